using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#pragma warning disable 649

namespace UI.Battle.Deploy.MapPanel
{
    /// <summary>
    /// A corps slot. A left click puts the corps selected in the corps panel here, or empties the
    /// slot when none is selected.
    /// </summary>
    public class SlotElement : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] Text numberText;
        [SerializeField] Text corpsName;

        int corpsIndex;

        public void Init(int corpsIndex)
        {
            this.corpsIndex = corpsIndex;
            // Corps index 0 shows "1", as the deployment areas do.
            numberText.text = (corpsIndex + 1).ToString();
            UpdateContent();
        }

        public void UpdateContent()
        {
            CorpsController corps = BattleLogic.instance.missionManager.playerCorps[corpsIndex];
            corpsName.text = corps == null ? string.Empty : corps.CorpsName;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            Deploy.RootController deploy = BattleUIController.instance.pages.deploy;
            deploy.mapPanel.SetCorps(corpsIndex, deploy.corpsPanel.SelectedCorps);
        }
    }
}
