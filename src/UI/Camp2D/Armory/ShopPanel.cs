/*
 * Fills the armory's shop list with the player's weapon records whose templates the current unit
 * kind can use, cheapest template first. Unlike the stock list, records the shop has run out of
 * are still listed, but disabled and marked not available. InitKind loads the kind's entity to get
 * the allowed templates and the min/max stats that the rows scale their bars by. Rows are pooled
 * ShopWeaponElement clones of the prefab, reused on each refresh, and surplus ones are hidden.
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
// Shop panel of the camp Armory.
//
//

namespace UI.Camp2D.Armory
{
	public class ShopPanel : MonoBehaviour
	{
		public RectTransform weaponPrefab;
        public ScrollRect scroll;
        public Text noRecordsText;

		private List<ShopWeaponElement> weaponElements = new List<ShopWeaponElement>();

        private WeaponTemplate[] availableWeapons;

        private Entity.MinMaxWeaponData minMaxWeaponData;

        /// <summary>
        /// Same lookup as the stock list: the entity name joins the player side's enum name and the
        /// kind's name, with the kind read from the armory page. Unknown kinds throw.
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
            scroll.verticalNormalizedPosition = 1f;

            InitKind();

            // A sorted copy of the player's records, cheapest template first.
            PlayerController.WeaponRec[] inventoryWeapons = PlayerController.instance.Weapons.OrderBy((PlayerController.WeaponRec a) => a.template.price).ToArray();
            int recIndex = 0;
            int recCount = inventoryWeapons.Length;
            // Stays visible only if no record passes the template filter.
            noRecordsText.gameObject.SetActive(true);

            for (int i = 0; i < recCount; i++)
            {
                PlayerController.WeaponRec inventoryItem = inventoryWeapons[i];
                // Only the template filter applies here; a zero shop count still yields a row.
                if (Array.IndexOf(availableWeapons, inventoryItem.template) < 0)
                    continue;

                noRecordsText.gameObject.SetActive(false);

                ShopWeaponElement element;
                // Reuses the next pooled row, or grows the pool by one when every row is in use.
                if (recIndex < weaponElements.Count)
                    element = weaponElements[recIndex];
                else
                    element = AddElement();
               
                // Init writes the shop count and buy price. The branch below must run after it so
                // it can override those texts for sold-out records.
                element.Init(ref inventoryItem, minMaxWeaponData);

                // At a zero or negative shop count the row is disabled, which blocks clicks and
                // selection, and its count text is blanked.
                if (inventoryItem.shopCount <= 0)
                {
                    element.Disabled = true;
                    element.availability.text = StaticKey.Shared.Weapon.NotAvailable.ToUpper();
                    element.inShopCountText.text = string.Empty;
                }
                else
                {
                    // Disabled is reset explicitly because a pooled row may have been disabled in
                    // an earlier refresh.
                    element.Disabled = false;
                    element.availability.text = StaticKey.Shared.Weapon.Available.ToUpper();
                }

                element.gameObject.SetActive(true);
                ++recIndex;
            }

            // Hides the rows not used in this refresh.
            for (; recIndex < weaponElements.Count; recIndex++)
                weaponElements[recIndex].gameObject.SetActive(false);
		}

		private ShopWeaponElement AddElement()
		{
			RectTransform element = GameObject.Instantiate<RectTransform>(weaponPrefab);
			element.SetParent(weaponPrefab.parent, false);
			var elementTool = element.GetComponent<ShopWeaponElement>();
			weaponElements.Add(elementTool);
			return elementTool;
		}
	}
}
