/*
 * Click handler for the unlocked "new brigade" slot. A left click makes the enclosing slot the
 * selected element of the corps content page.
 */
using UI.Camp2D.Army.CorpsContent.NewBrigade;
using UnityEngine;
using UnityEngine.EventSystems;
using UI.Camp2D.Army.CorpsContent;
namespace UI.Camp2D.Army.CorpsContent.NewBrigade
{
	public class NormalState : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.SelectedElement = base.GetComponentInParent<RootController>();
		}
	}
}
