/*
 * Shows one corps as a clickable entry in the army-order panel and feeds its units into the units
 * list. Init binds the entry to a corps controller, reuses or creates one division entry per
 * division, hides any leftover pooled entries, then refreshes visibility. The whole entry hides
 * itself when the corps is not available for spawning in ManualSpawnArea. A left click makes it
 * the panel's selected entry, and AddUnits then adds the corps' own unit, its direct units and
 * each division's units to the list. CorpsLayoutGroup keeps the corps row at least 100 units wide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.General.Deployment.ArmyOrder
{
    public class CorpsElement : MonoBehaviour, IPointerClickHandler, iSelectable, ISelectableElement
    {
        public Text corpsName;
        public RectTransform divisionElementPrefab;
        public GameObject selectGO;

        /// <summary>
        /// Number of pooled division entries bound to the current corps; entries at or past this
        /// index stay hidden and are skipped by UpdateVisibility and AddUnits.
        /// </summary>
        private int divisionElementsCount;
        private CorpsController corps;
        /// <summary>
        /// Pool of division entries that is reused across Init calls and never shrinks.
        /// </summary>
        private List<DivisionElement> divisionElements = new List<DivisionElement>();

        public void Init(CorpsController corps)
        {
            this.corps = corps;

            corpsName.text = corps.CorpsName;

            // i is declared outside the loop so its final value is the count of entries in use;
            // with 3 divisions and a pool of 5, i ends at 3 and entries 3 and 4 are hidden below.
            var i = 0;
            for (int n = corps.divisions.Count; i < n; i++)
            {
                DivisionElement element;
                if (i < divisionElements.Count)
                {
                    element = divisionElements[i];
                }
                else
                {
                    element = AddDivisionElement();
                }
                element.Init(corps.divisions[i]);
            }
            divisionElementsCount = i;

            for (; i < divisionElements.Count; i++)
            {
                divisionElements[i].gameObject.SetActive(false);
            }

            UpdateVisibility();
        }

        public CorpsController Corps
        {
            get
            {
                return corps;
            }
        }

        public bool Selected
        {
            get
            {
                return selectGO.activeSelf;
            }
            set
            {
                // Skips SetActive when the highlight already matches.
                if (selectGO.activeSelf == value)
                    return;

                selectGO.SetActive(value);
            }
        }

        private DivisionElement AddDivisionElement()
        {
            var tr = Instantiate(divisionElementPrefab);
            // Passing false keeps the prefab's local layout, and the copy becomes a sibling of the
            // template under the same parent.
            tr.SetParent(divisionElementPrefab.parent, false);
            var element = tr.GetComponent<DivisionElement>();
            divisionElements.Add(element);
            return element;
        }

        public void UpdateVisibility()
        {
            // An unavailable corps hides the whole entry, divisions included, and its division
            // entries are not refreshed.
            if (!ManualSpawnArea.IsAvailableToSpawn(corps))
            {
                gameObject.SetActive(false);
                return;
            }

            // Only bound entries are refreshed, so pooled leftovers stay hidden.
            for (int i = 0; i < divisionElementsCount; i++)
            {
                divisionElements[i].UpdateVisibility();
            }
            gameObject.SetActive(true);
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                BattleUIController.instance.pages.general.deployment.armyOrder.SelectedElement = this;
        }
        public void AddUnits(Battle.General.Deployment.UnitsList.RootController unitsList)
        {
            // The corps' own unit, looked up by the corps id, goes into the list first when it can
            // still be spawned.
            if (ManualSpawnArea.IsAvailableToSpawn(corps.id))
            {
                unitsList.AddUnit(BattleController.instance.GetUnit(corps.id).initData);
            }

            var count = corps.units.Count;
            for (int i = 0; i < count; i++)
            {
                var unitId = corps.units[i];
                // Units that can no longer be spawned are left out.
                if (!ManualSpawnArea.IsAvailableToSpawn(unitId)) continue;
                unitsList.AddUnit(BattleController.instance.GetUnit(unitId).initData);
            }

            // Division groups come after the direct units, so the list order is corps unit, direct
            // units, then each division in order.
            for (int i = 0; i < divisionElementsCount; i++)
            {
                divisionElements[i].AddUnits(unitsList);
            }
        }

        /// <summary>
        /// Explicit interface member that returns the component's own GameObject, which the
        /// army-order panel checks to see whether the entry is still visible.
        /// </summary>
        GameObject ISelectableElement.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }

    public class CorpsLayoutGroup : HorizontalLayoutGroup
    {
        public override float minWidth
        {
            get
            {
                // Reports at least 100 even when the children need less.
                return Mathf.Max(base.minWidth, 100);
            }
        }
    }
}
