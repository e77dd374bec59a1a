/*
 * Shows a division group in the deployment units list. It has a header entry for the whole
 * division and a collapsible container with one pooled entry per brigade. Init fills the header,
 * collapses the group, then binds or creates brigade entries and hides any surplus ones. Selecting
 * the header or a brigade entry opens the group through Expanded.
 */
using UnityEngine;

namespace UI.Battle.General.Deployment.UnitsList
{
    public class DivisionElement : MonoBehaviour
    {
        public DivisionUnitElement divisionUnit;
        public RectTransform brigadeElementPrefab;
        public GameObject brigadesGO;
        /// <summary>
        /// Mirrors brigadesGO's active state; it starts false.
        /// </summary>
        private bool expanded;
        private int brigadeElementsCount;
        private System.Collections.Generic.List<DivisionUnitElement> brigadeElements = new System.Collections.Generic.List<DivisionUnitElement>();

        public void Init(DivisionModelInitData division)
        {
            divisionUnit.Init(division);
            // Each time the group is bound again it starts collapsed.
            Expanded = false;
            var count = division.brigades.Count;
            brigadeElementsCount = 0;
            for (int i = 0; i < count; i++)
            {
                DivisionUnitElement element;
                // brigadeElementsCount also serves as the next pool index to reuse.
                if (brigadeElementsCount < brigadeElements.Count)
                {
                    element = brigadeElements[brigadeElementsCount];
                }
                else
                {
                    element = AddBrigadeElement();
                }
                brigadeElementsCount++;
                // Brigade entries use the same DivisionUnitElement type as the header.
                element.Init(division.brigades[i]);
                element.gameObject.SetActive(true);
            }

            // Entries left over from a larger previous division are hidden.
            for (int i = brigadeElementsCount; i < brigadeElements.Count; i++)
            {
                brigadeElements[i].gameObject.SetActive(false);
            }
        }

        private DivisionUnitElement AddBrigadeElement()
        {
            var tr = Instantiate(brigadeElementPrefab);
            tr.SetParent(brigadeElementPrefab.parent, false);
            var element = tr.GetComponent<DivisionUnitElement>();
            brigadeElements.Add(element);
            return element;
        }

        public bool Expanded {
            get
            {
                return expanded;
            }
            set
            {
                // brigadesGO is toggled only when the value actually changes.
                if (expanded == value)
                    return;
                expanded = value;
                brigadesGO.SetActive(expanded);
            }
        }
    }
}
