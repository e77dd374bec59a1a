/*
 * Header tab for one camp page. It shows its selection marker while that page is current. On a
 * left click it plays a click and the page's camp sound state when CampSound exists, then makes
 * the page current.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Camp2D.StaticContent
{
	public class PageHeaderButton : MouseOver, IPointerClickHandler
	{
		[SerializeField]
		Camp2DUIController.EPage	page;
		[SerializeField]
		GameObject					selectGO;


		void	Start()
		{
			// Subscribing and then calling the handler once makes the marker match the page that
			// is already current, before any change event.
			Camp2DUIController.instance.OnCurrentPageChange += OnCurrentPageChange;

			OnCurrentPageChange(Camp2DUIController.instance.GetCurrentPage());

			// With a MultiDayController present, every tab except Army disables its own component.
			if ( MultiDayController.instance != null )
				enabled = page == Camp2DUIController.EPage.Army;
		}

		void	OnCurrentPageChange( UIPage_Base currentPage )
		{
			// The page argument is ignored; selection is compared against the controller's
			// CurrentPage enum.
			selectGO.SetActive( Camp2DUIController.instance.CurrentPage == page );
		}

		public void	OnPointerClick( PointerEventData eventData )
		{
			if ( eventData.button == PointerEventData.InputButton.Left )
			{
				if ( CampSound.instance != null )
				{
					CampSound.instance.Click();

					switch ( page )
					{
					case Camp2DUIController.EPage.Army:
						CampSound.instance.SetState((int)CampSound.State.ARMY);
						break;
					case Camp2DUIController.EPage.Armory:
						CampSound.instance.SetState((int)CampSound.State.ARMORY);
						break;
					case Camp2DUIController.EPage.Barracks:
						CampSound.instance.SetState((int)CampSound.State.BARACKS);
						break;
					case Camp2DUIController.EPage.Career:
						CampSound.instance.SetState((int)CampSound.State.CAREER);
						break;
					}
				}

				Camp2DUIController.instance.CurrentPage = page;
			}
		}
	}
}
