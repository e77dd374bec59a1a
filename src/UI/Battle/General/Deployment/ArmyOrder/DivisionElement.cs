/*
 * Shows one division inside a corps entry of the army-order panel, and turns its units into
 * units-list entries when it is selected. Init stores the division, shows its number text and sets
 * visibility from whether ManualSpawnArea still allows spawning it. In AddUnits, if the division
 * itself is unavailable, each available unit is added on its own. If it is available, non-infantry
 * units are added on their own and the available infantry are grouped into one division entry
 * whenever there are two or more.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

namespace UI.Battle.General.Deployment.ArmyOrder
{
    public class DivisionElement : MonoBehaviour, IPointerClickHandler, iSelectable, ISelectableElement
    {
        public Text numberText;
        public GameObject selectGO;

        private DivisionController division;

        /// <summary>
        /// Pooled entries can be bound again, so every field is overwritten here.
        /// </summary>
        public void Init(DivisionController division)
        {
            this.division = division;

            numberText.text = division.NumberText;

            UpdateVisibility();
        }
        public DivisionController Division
        {
            get
            {
                return division;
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
                if (selectGO.activeSelf == value)
                    return;

                selectGO.SetActive(value);
            }
        }

        public void AddUnits(Battle.General.Deployment.UnitsList.RootController unitsList)
        {
            int unitsCount = division.units.Count;
            // When the division itself cannot be spawned, its units are listed individually and no
            // grouping happens.
            if (!ManualSpawnArea.IsAvailableToSpawn(division.id))
            {
                for (int i = 0; i < unitsCount; i++)
                {
                    var unitId = division.units[i];
                    if (!ManualSpawnArea.IsAvailableToSpawn(unitId)) continue;
                    unitsList.AddUnit(BattleController.instance.GetUnit(unitId).initData);
                }
            }
            else
            {
                // The capacity is only an upper bound, because unavailable and non-infantry units
                // are skipped.
                var tempUnitsList = new List<BrigadeModelInitData>(unitsCount);
                for (int i = 0; i < unitsCount; i++)
                {
                    var unitId = division.units[i];
                    if (!ManualSpawnArea.IsAvailableToSpawn(unitId)) continue;
                    var unit = BattleController.instance.GetUnit(unitId).initData;
                    // Non-infantry units are added right away, so they appear before the grouped
                    // infantry.
                    if (unit.kind != EUnitKind.Infantry)
                    {
                        unitsList.AddUnit(unit);
                    }
                    else
                    {
                        // The cast throws InvalidCastException if an infantry unit's init data is
                        // not BrigadeModelInitData.
                        tempUnitsList.Add((BrigadeModelInitData)unit);
                    }
                }

                // With no infantry nothing is added; with one brigade it is added alone; with
                // three brigades a single DivisionModelInitData holding all three is added.
                if (tempUnitsList.Count < 2)
                {
                    for (int i = 0; i < tempUnitsList.Count; i++)
                    {
                        unitsList.AddUnit(tempUnitsList[i]);
                    }
                }
                else
                {
                    unitsList.AddUnit(new DivisionModelInitData(tempUnitsList));
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                BattleUIController.instance.pages.general.deployment.armyOrder.SelectedElement = this;
        }

        public void UpdateVisibility()
        {
            // Visibility depends only on whether the division is still available in
            // ManualSpawnArea.
            gameObject.SetActive(ManualSpawnArea.IsAvailableToSpawn(division));
        }

        GameObject ISelectableElement.gameObject
        {
            get
            {
                return gameObject;
            }
        }
    }
}
