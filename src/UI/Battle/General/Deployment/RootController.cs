/*
 * Runs the deployment page. Show creates one area entry for each ManualSpawnArea in the current
 * mission whose player corps slot is filled, locks every unit that was not already locked, selects
 * the first area and moves the camera to it, and subscribes to unit created and removed events.
 * Hide undoes this in reverse. It unsubscribes, clears the selection, unlocks only the units this
 * page locked, and destroys the area entries. Changing SelectedArea cancels the current input
 * command and re-initialises the army-order panel for the new area. Unit events are applied to the
 * selected area and then refresh the lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UI.Battle.General.Deployment.ArmyOrder;

namespace UI.Battle.General.Deployment
{
    public class RootController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform areaElementPrefab;
        public UnitsList.RootController unitsList;
        public ArmyOrder.RootController armyOrder;
        /// <summary>
        /// Number of area entries bound during the last Show; only these are searched by
        /// CheckAreaClick and destroyed by Hide.
        /// </summary>
        private int areaElementsCount;
        private AreaElement selectedArea;
        private List<AreaElement> areaElements = new List<AreaElement>();
        /// <summary>
        /// Units this page locked itself, so Hide unlocks only them and leaves units that were
        /// locked beforehand still locked.
        /// </summary>
        private List<GOAP.UnitModel> lockUnits = new List<GOAP.UnitModel>();

        public void Show()
        {
            var areas = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<ManualSpawnArea>();
            var c = 0;

            foreach (var area in areas)
            {
                // Areas whose player corps slot is null get no entry.
                if (BattleLogic.instance.missionManager.playerCorps[area.corpsIndex] == null) continue;
                AreaElement element;
                if (c < areaElements.Count)
                {
                    element = areaElements[c];
                }
                else
                {
                    element = AddAreaElement();
                }
                element.Init(area);
                element.gameObject.SetActive(true);
                c++;
            }
            areaElementsCount = c;
            // Pooled entries beyond the bound count are hidden.
            for (; c < areaElements.Count; c++)
            {
                areaElements[c].gameObject.SetActive(false);
            }

            var units = GOAP.UnitManager.instance.units;
            for (int i = 0, n = GOAP.UnitManager.instance.unitsCount; i < n; i++)
            {
                var unit = units[i];
                // Units that are already locked are not recorded, so Hide will not unlock them.
                if (unit.Locked)
                    continue;
                lockUnits.Add(unit);
                unit.Locked = true;
            }

            // When any area qualified, areaElements[0] is the first qualifying area.
            SelectedArea = areaElements[0];
            CameraController.instance.FocusAnimate(areaElements[0].Area.transform.position.ConvertPos(), 0.2f);

            // Subscribing after the lock pass means units created from now on are tracked through
            // OnUnitCreated.
            GOAP.UnitManager.instance.OnUnitCreated += OnUnitCreated;
            GOAP.UnitManager.instance.OnUnitRemoved += OnUnitRemoved;

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Hiding a page that is already inactive does nothing, so the unlock and destroy steps
            // run at most once per Show.
            if (!gameObject.activeSelf)
                return;

            GOAP.UnitManager.instance.OnUnitRemoved -= OnUnitRemoved;
            GOAP.UnitManager.instance.OnUnitCreated -= OnUnitCreated;

            // Clearing the area also clears the army-order selection and hides that panel before
            // the entries are destroyed.
            SelectedArea = null;
            for (int i = lockUnits.Count - 1; i >= 0; i--)
            {
                lockUnits[i].Locked = false;
            }
            lockUnits.Clear();

            for (int i = 0; i < areaElementsCount; i++)
            {
                // Only bound entries are destroyed, but the whole list is cleared, so the next
                // Show builds entries from scratch.
                areaElements[i].Destroy();
            }
            areaElements.Clear();
            areaElementsCount = 0;

            gameObject.SetActive(false);
        }

        private void OnUnitCreated(GOAP.UnitModel unit)
        {
            // New units are recorded so that Hide unlocks them.
            lockUnits.Add(unit);
            // New units go to whichever area is currently selected.
            selectedArea.AddUnit(unit);
            UpdateUnitsList();
        }

        private void OnUnitRemoved(GOAP.UnitModel unit)
        {
            lockUnits.Remove(unit);
            selectedArea.RemoveUnit(unit);
            UpdateUnitsList();
        }

        private AreaElement AddAreaElement()
        {
            var tr = Instantiate(areaElementPrefab);
            tr.SetParent(areaElementPrefab.parent, false);
            var element = tr.GetComponent<AreaElement>();
            areaElements.Add(element);
            return element;
        }

        public AreaElement SelectedArea
        {
            get
            {
                return selectedArea;
            }
            set
            {
                if (selectedArea == value)
                    return;

                // Any pending input command and the map selection are reset before the area
                // changes.
                GameInputController.instance.AbortCurrentCommand();
                GameInputController.instance.ResetSelection();

                if (selectedArea != null)
                    selectedArea.Selected = false;

                selectedArea = value;

                if (selectedArea != null)
                {
                    selectedArea.Selected = true;
                    // The panel is initialised for the new area before it is shown.
                    armyOrder.Init(selectedArea.Area);
                    armyOrder.gameObject.SetActive(true);
                }
                else
                {
                    armyOrder.SelectedElement = null;
                    armyOrder.gameObject.SetActive(false);
                }
            }
        }

        public void UpdateUnitsList()
        {
            // The selection is saved before the refresh. If UpdateVisibility moves the selection,
            // the SelectedElement setter has already rebuilt the units list, so the list is
            // rebuilt here only when the selection stayed the same.
            var elem = armyOrder.SelectedElement;
            armyOrder.UpdateVisibility();
            if (armyOrder.SelectedElement == elem)
                unitsList.UpdateUnitsList();
        }
        public bool CheckAreaClick(Vector3 clickPos)
        {
            // The first bound area whose transform contains the point wins.
            for (int i = 0; i < areaElementsCount; i++)
            {
                var element = areaElements[i];
                if (element.Area.transform.Contains(clickPos))
                {
                    SelectedArea = element;
                    return true;
                }
            }
            return false;
        }
    }
}
