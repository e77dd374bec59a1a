/*
 * Shows a corps' name, soldier total and guns on the deploy screen. Clicks go to the corps panel's
 * RootController, which holds the one selected element, and Selected reads and writes only the
 * highlight object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy.CorpsPanel
{
    /// <summary>
    /// One player corps with its strength. A left click selects it, a second one deselects it.
    /// </summary>
    public class CorpsElement : MonoBehaviour, IPointerClickHandler, iSelectable
    {
        [SerializeField] Text corpsName;
        [SerializeField] Text soldiersText;
        [SerializeField] Text gunsText;
        [SerializeField] GameObject selectGO;

        CorpsController corps;

        public CorpsController Corps { get { return corps; } }

        public void Init(CorpsController corps)
        {
            this.corps = corps;
            corpsName.text = corps.CorpsName;
            soldiersText.text = (corps.Soldiers + corps.SoldiersArtillery).ToString();
            gunsText.text = corps.Guns.ToString();
            selectGO.SetActive(false);
        }

        public bool Selected
        {
            get
            {
                // Selection lives only in selectGO's active flag, so anything that deactivates
                // selectGO also makes the element read as deselected.
                return selectGO.activeSelf;
            }
            set
            {
                selectGO.SetActive(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            RootController root = BattleUIController.instance.pages.deploy.corpsPanel;
            // Clicking the element that is already selected sets null; clicking any other element
            // replaces the selection.
            root.SelectedElement = root.SelectedElement == this ? null : this;
        }
    }
}
