/*
 * Lists one element per player corps and keeps at most one of them selected, so a map slot can
 * read the chosen corps through SelectedCorps. The elements are made once in Start, so corps added
 * to the army later get no element.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 649

namespace UI.Battle.Deploy.CorpsPanel
{
    /// <summary>
    /// The player's corps; the selected one goes to the map slot clicked next.
    /// </summary>
    public class RootController : MonoBehaviour
    {
        [SerializeField] RectTransform corpsElementPrefab;

        List<CorpsElement> elements = new List<CorpsElement>();
        CorpsElement selectedElement;

        void Start()
        {
            List<CorpsController> army = ArmyOrderController.instance.PlayerCorps;
            for (int i = 0; i < army.Count; i++)
            {
                CorpsElement element = UIUtil.AddElement(elements, corpsElementPrefab);
                element.Init(army[i]);
                element.gameObject.SetActive(true);
            }
        }

        public CorpsElement SelectedElement
        {
            get
            {
                return selectedElement;
            }
            set
            {
                // Setting the same element again does nothing; otherwise the old element is
                // unmarked before the new one is marked, so only one shows as selected.
                if (selectedElement == value)
                    return;
                if (selectedElement != null)
                    selectedElement.Selected = false;
                selectedElement = value;
                if (selectedElement != null)
                    selectedElement.Selected = true;
            }
        }

        public CorpsController SelectedCorps
        {
            get
            {
                // With nothing selected this gives null, and a slot click then empties that slot.
                return selectedElement == null ? null : selectedElement.Corps;
            }
        }
    }
}
