/*
 * Runs the army-order panel for one spawn area. Init shows the player corps assigned to the area
 * in a single corps entry, which is created once and reused, and then selects that entry.
 * SelectedElement keeps exactly one entry highlighted. When the selection changes it rebuilds the
 * deployment units list, or hides the list when the selection is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Battle.General.Deployment.ArmyOrder
{
    public class RootController : MonoBehaviour
    {
        public RectTransform corpsElementPrefab;
        private ISelectableElement selectedElement;
        private List<CorpsElement> corpsElements = new List<CorpsElement>();

        public void Init(ManualSpawnArea area)
        {
            // Clearing first makes the assignment below count as a change, so the units list is
            // rebuilt even if the same entry was already selected.
            SelectedElement = null;
            CorpsElement element;
            if (corpsElements.Count == 0)
            {
                element = AddCorpsElement();
            }
            else
            {
                element = corpsElements[0];
            }
            // The area's corpsIndex picks the entry from the mission's playerCorps list.
            element.Init(BattleLogic.instance.missionManager.playerCorps[area.corpsIndex]);
            SelectedElement = element;
        }

        public void UpdateVisibility()
        {
            corpsElements[0].UpdateVisibility();
            // If the selected entry, such as a division, was hidden by the refresh, the selection
            // falls back to the corps entry. This relies on Init having created corpsElements[0].
            if (selectedElement != null && !selectedElement.gameObject.activeSelf)
            {
                SelectedElement = corpsElements[0];
            }
        }

        private CorpsElement AddCorpsElement()
        {
            var tr = Instantiate(corpsElementPrefab);
            tr.SetParent(corpsElementPrefab.parent, false);
            var element = tr.GetComponent<CorpsElement>();
            corpsElements.Add(element);
            return element;
        }

        public ISelectableElement SelectedElement
        {
            get
            {
                return selectedElement;
            }
            set
            {
                // Assigning the current entry again does nothing, so the units list is not
                // rebuilt.
                if (selectedElement == value)
                    return;

                if (selectedElement != null)
                    selectedElement.Selected = false;

                selectedElement = value;

                if (selectedElement != null)
                {
                    selectedElement.Selected = true;

                    // The field is assigned before this call because UpdateUnitsList reads this
                    // property to decide which units to show.
                    BattleUIController.instance.pages.general.deployment.unitsList.UpdateUnitsList();
                }
                else
                {
                    BattleUIController.instance.pages.general.deployment.unitsList.gameObject.SetActive(false);
                }
            }
        }
    }
}
