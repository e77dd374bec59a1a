/*
 * The list is built in four steps. UpdateUnitsList hides every entry and asks the selected
 * army-order entry to add its units through AddUnit. It then selects the first division header, or
 * else the first brigade, and shows the panel only if something was added. AddUnit chooses a
 * division or brigade entry by the init data's type. Reused entries are moved with SetSiblingIndex
 * so the on-screen order follows the order of the calls. Each selection change resets the map
 * selection and updates the general page's content.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.Deployment.UnitsList
{
    /// <summary>
    /// Units list for the selected army-order entry. Brigade and division entries are pooled and
    /// counted by brigadeElementsCount and divisionElementsCount.
    /// </summary>
    public class RootController : MonoBehaviour
    {
        [SerializeField]
        private RectTransform brigadeElementPrefab;
        [SerializeField]
        private RectTransform divisionElementPrefab;
        [SerializeField]
        private ScrollRect unitScroll;

        /// <summary>
        /// Both counts are reset to zero by UpdateUnitsList before the list is refilled.
        /// </summary>
        private int brigadeElementsCount;
        private int divisionElementsCount;
        private ISelectableElement selectedElement;

        private List<BrigadeElement> brigadeElements = new List<BrigadeElement>();
        private List<DivisionElement> divisionElements = new List<DivisionElement>();

        private BrigadeElement AddBrigadeElement()
        {
            var tr = Instantiate(brigadeElementPrefab);
            tr.SetParent(brigadeElementPrefab.parent, false);
            var element = tr.GetComponent<BrigadeElement>();
            brigadeElements.Add(element);
            return element;
        }

        private DivisionElement AddDivisionElement()
        {
            var tr = Instantiate(divisionElementPrefab);
            tr.SetParent(divisionElementPrefab.parent, false);
            var element = tr.GetComponent<DivisionElement>();
            divisionElements.Add(element);
            return element;
        }

        public void AddUnit(UnitModelInitData initData)
        {
            // Any init data that is neither division nor brigade data throws.
            if (initData is DivisionModelInitData)
            {
                AddDivision((DivisionModelInitData)initData);
            }
            else if (initData is BrigadeModelInitData)
            {
                AddBrigade((BrigadeModelInitData)initData);
            }
            else
            {
                throw new System.Exception("Unknown unit type " + initData.GetType());
            }
        }

        private void AddBrigade(BrigadeModelInitData brigade)
        {
            if (brigade is SupplyModelInitData)
            {
                var supply = (SupplyModelInitData)brigade;
                // A supply unit with no remaining supply cost is left out and does not use a pool
                // slot.
                if (supply.currentSupplyCost <= 0) return;
            }

            BrigadeElement element;
            if (brigadeElementsCount < brigadeElements.Count)
            {
                element = brigadeElements[brigadeElementsCount];
                // The sibling index equals the number of entries placed so far. After 2 brigades
                // and 1 division, a reused brigade moves to index 3, so the order follows the
                // calls across both pools. New entries are placed last by SetParent.
                element.transform.SetSiblingIndex(brigadeElementsCount + divisionElementsCount);
            }
            else
            {
                element = AddBrigadeElement();
            }
            // The count is incremented after SetSiblingIndex, so the index counts only entries
            // placed earlier.
            brigadeElementsCount++;
            element.Init(brigade);
            element.gameObject.SetActive(true);
        }

        private void AddDivision(DivisionModelInitData division)
        {
            DivisionElement element;
            if (divisionElementsCount < divisionElements.Count)
            {
                element = divisionElements[divisionElementsCount];
                element.transform.SetSiblingIndex(brigadeElementsCount + divisionElementsCount);
            }
            else
            {
                element = AddDivisionElement();
            }
            divisionElementsCount++;
            element.Init(division);
            element.gameObject.SetActive(true);
        }

        public ISelectableElement SelectedElement
        {
            get
            {
                return selectedElement;
            }
            set
            {
                if (selectedElement == value)
                    return;

                if (selectedElement != null)
                    selectedElement.Selected = false;

                selectedElement = value;

                if (selectedElement != null)
                {
                    selectedElement.Selected = true;
                    // Choosing a list entry clears the unit selection on the map.
                    GameInputController.instance.ResetSelection();
                }

                // Content is updated on every change, including when the selection is cleared.
                BattleUIController.instance.pages.general.UpdateContent();
            }
        }

        public void UpdateUnitsList()
        {
            // The selection is cleared first so the old entry is unhighlighted before it is
            // hidden.
            SelectedElement = null;
            for (int i = 0; i < brigadeElementsCount; i++)
            {
                brigadeElements[i].gameObject.SetActive(false);
            }
            brigadeElementsCount = 0;
            for (int i = 0; i < divisionElementsCount; i++)
            {
                divisionElements[i].gameObject.SetActive(false);
            }
            divisionElementsCount = 0;

            // The scroll view is reset to the middle for every rebuild.
            unitScroll.horizontalNormalizedPosition = 0.5f;
            var areaElement = BattleUIController.instance.pages.general.deployment.armyOrder.SelectedElement;
            if (areaElement != null)
            {
                areaElement.AddUnits(this);
            }
            if (divisionElementsCount > 0)
            {
                // A division header is preferred; selecting it also expands its group.
                SelectedElement = divisionElements[0].divisionUnit;
            }
            else if (brigadeElementsCount > 0)
            {
                SelectedElement = brigadeElements[0];
            }
            // The panel stays hidden when the selected army-order entry added nothing.
            gameObject.SetActive(HasActiveElement);
        }

        public bool HasActiveElement
        {
            get
            {
                return brigadeElementsCount > 0 || divisionElementsCount > 0;
            }
        }
    }
}
