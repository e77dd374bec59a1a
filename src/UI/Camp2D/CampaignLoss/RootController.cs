using UnityEngine;
using UnityEngine.UI;
namespace UI.Camp2D.CampaignLoss
{
    /// <summary>
    /// Final page of a lost campaign. The only way on is back to the main menu.
    /// </summary>
    public class RootController : UIPage_Base
    {
        [SerializeField]
        private Text commanderName;
        public override void Show()
        {
            this.commanderName.text = PlayerController.instance.CommanderName;
            base.Show();
        }
        public void OnMainMenuClick()
        {
            LevelManager.LoadMainMenu();
        }
        public void Destroy()
        {
        }
    }
}
