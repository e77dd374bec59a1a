using UnityEngine;
using UI.Camp2D.Menu;

namespace UI.Camp2D.Menu.Save
{
	public class RootController : MonoBehaviour
	{
		public void		Show()
		{
			// Re-initialised on every entry so the list reflects saves made since the last visit; the list is
			// hidden since it last closed, and Init shows it again.
			GetComponentInChildren<UI.Shared.SaveGame.RootController>(true).Init();
		}

		public void OnBackClick()
		{
			// Going back to Normal makes the menu call Hide on the shared save-game panel.
			Camp2DUIController.instance.menu.State = Camp2D.Menu.RootController.EState.Normal;
		}
	}
}
