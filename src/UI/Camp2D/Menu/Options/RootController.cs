/*
 * Back button of the options screen: returns the camp menu to its Normal state through
 * Camp2DUIController.
 */
using UnityEngine;
namespace UI.Camp2D.Menu.Options
{
    public class RootController : MonoBehaviour
    {
        public void OnBackClick()
        {
            MonoBehaviourSingleton<Camp2DUIController>.instance.menu.State = UI.Camp2D.Menu.RootController.EState.Normal;
        }
    }
}
