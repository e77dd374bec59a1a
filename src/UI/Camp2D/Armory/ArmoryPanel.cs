/*
 * Fills the armory's stock list with the player's weapons that the currently selected unit kind
 * can use. UpdateContent asks InitKind for that kind's allowed templates and its min/max stats. It
 * then walks the player's weapon records by ascending template price and reuses pooled
 * StockWeaponElement rows, creating new ones from the prefab only when the pool runs short. Rows
 * left over from a longer earlier list are hidden rather than destroyed.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

using GOAP;
using Newtonsoft.Json;

//
//
// Armory panel on the camp.
//
//

namespace UI.Camp2D.Armory
{
	public class ArmoryPanel : MonoBehaviour
	{
		public RectTransform weaponPrefab;
        public ScrollRect scroll;
        public Text noRecordsText;
        
		private List<StockWeaponElement> weaponElements = new List<StockWeaponElement>();
        
        /// <summary>
        /// Templates the current kind may use; set by InitKind and used as the filter in
        /// UpdateContent.
        /// </summary>
        private WeaponTemplate[] availableWeapons;

        /// <summary>
        /// Per-kind maxima that the rows use to scale their stat bars.
        /// </summary>
        private Entity.MinMaxWeaponData minMaxWeaponData;

        /// <summary>
        /// Loads the entity whose name joins the player side's enum name with the kind's name. The
        /// kind is read from the armory page of the Camp2DUIController singleton, and any kind
        /// outside the four cases throws.
        /// </summary>
        private void InitKind()
        {
            Entity entity;
            switch (MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.CurrentKind)
            {
                case EUnitKind.Infantry:
                    entity = Entity.Load(RuntimeVars.playerSide.ToString() + EUnitKind.Infantry.ToString());
                    break;
                case EUnitKind.Cavalry:
                    entity = Entity.Load(RuntimeVars.playerSide.ToString() + EUnitKind.Cavalry.ToString());
                    break;
                case EUnitKind.Artillery:
                    entity = Entity.Load(RuntimeVars.playerSide.ToString() + EUnitKind.Artillery.ToString());
                    break;
                case EUnitKind.Skirmish:
                    entity = Entity.Load(RuntimeVars.playerSide.ToString() + EUnitKind.Skirmish.ToString());
                    break;
                default:
                    throw new Exception("Unknown kind: " + MonoBehaviourSingleton<Camp2DUIController>.instance.pages.armory.CurrentKind);
            }
            availableWeapons = entity.availableWeapons;
            minMaxWeaponData = entity.GetMinMaxWeaponData();
        }

        public void UpdateContent()
        {
            // Scrolls back to the top on every refresh.
            scroll.verticalNormalizedPosition = 1f;

            InitKind();

            PlayerController.WeaponRec[] inventoryWeapons = PlayerController.instance.Weapons.OrderBy((PlayerController.WeaponRec a) => a.template.price).ToArray();
            int recIndex = 0;
            int recCount = inventoryWeapons.Length;
            // Shown until the first record passes the filter, so an empty or fully filtered
            // inventory leaves the message visible.
            noRecordsText.gameObject.SetActive(true);

            for (int i = 0; i < recCount; i++)
            {
                PlayerController.WeaponRec inventoryItem = inventoryWeapons[i];
                // Skips records with nothing in stock and templates this kind cannot use.
                if (inventoryItem.stockCount <= 0 || Array.IndexOf(availableWeapons, inventoryItem.template) < 0)
                    continue;

                noRecordsText.gameObject.SetActive(false);
                StockWeaponElement element;
                // recIndex counts the rows shown so far. It always points at the next pooled row
                // or equals the pool size, in which case AddElement grows the pool by one.
                if (recIndex < weaponElements.Count)
                    element = weaponElements[recIndex];
                else
                    element = AddElement();

                element.Init(ref inventoryItem, minMaxWeaponData);
                element.gameObject.SetActive(true);
                ++recIndex;
            }

            // Hides pooled rows beyond the ones filled this time.
            for (; recIndex < weaponElements.Count; recIndex++)
                weaponElements[recIndex].gameObject.SetActive(false);
		}

		private StockWeaponElement AddElement()
		{
			// Clones the prefab under the prefab's own parent; worldPositionStays false keeps its
			// layout values local.
			RectTransform element = GameObject.Instantiate<RectTransform>(weaponPrefab);
			element.SetParent(weaponPrefab.parent, false);
			var elementTool = element.GetComponent<StockWeaponElement>();
			weaponElements.Add(elementTool);
			return elementTool;
		}
	}
}
