/*
 * Button handlers for the camp menu's main screen. Save, Load and Options switch the menu's state,
 * and Exit asks for confirmation before loading the main menu. Back, or Escape pressed while no
 * window is open, hides the menu.
 */
using I2.Loc;
using System;
using UnityEngine;
namespace UI.Camp2D.Menu.Normal
{
    public class RootController : MonoBehaviour
    {
        public void OnSaveClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.menu.State = UI.Camp2D.Menu.RootController.EState.Save;
        }
        public void OnLoadClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.menu.State = UI.Camp2D.Menu.RootController.EState.Load;
        }
        public void OnOptionsClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.menu.State = UI.Camp2D.Menu.RootController.EState.Options;
        }
        public void OnExitClick()
        {
            // The confirmation offers Ok and Cancel; OnExitConfirm leaves the scene only on Ok.
            MonoBehaviourSingleton<Camp2DUIController>.instance.ShowConfirmation(ScriptLocalization.Get("Shared/MessageExitToMainMenu"), EButton.Ok | EButton.Cancel, new Action<EButton>(this.OnExitConfirm));
        }
        private void OnExitConfirm(EButton button)
        {
            if (button != EButton.Ok)
            {
                return;
            }
            LevelManager.LoadMainMenu();
        }
        public void OnBackClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.menu.Hide();
        }
        private void Update()
        {
            // Escape closes the menu only when no window is open, so pressing it over an open
            // window doesn't also hide the menu.
            if (Input.GetKeyDown(KeyCode.Escape) && MonoBehaviourSingleton<Camp2DUIController>.instance.windowsController.CurrentWindow == null)
            {
                this.OnBackClick();
            }
        }
    }
}
