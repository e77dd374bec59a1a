/*
 * Menu button handler that opens the camp menu in its Normal state.
 */
using UnityEngine;
using UI.Camp2D.Menu;

namespace UI.Camp2D.StaticContent
{
	public class MenuPanel : MonoBehaviour
	{
		public void	OnMenuClick()
		{
			Camp2DUIController.instance.menu.Show();
		}
	}
}
