using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.Window.BattleProgress
{
	public sealed class RootController : UI.Window, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private Image background;
		[SerializeField] private Sprite[] backgroundSprites;

		[SerializeField] private Text battleName;

		/// <summary>
		/// Only a left click plays the start sound; an outside action closes silently.
		/// </summary>
		public void OnPointerClick( PointerEventData eventData )
		{
			if( PointerEventData.InputButton.Left == eventData.button )
			{
				GlobalSoundManager.instance.PlayStartBattleEffect();
				Close();
			}
		}

		public override void OnOutsideAction()
		{
			Close();
		}

		/// <summary>
		/// The empty down and up handlers make this window the receiver of the press, so the event
		/// does not go on to parent objects.
		/// </summary>
		public void OnPointerDown( PointerEventData eventData )
		{

		}

		public void OnPointerUp( PointerEventData eventData )
		{

		}

		public override void Open( WindowsController windowsController )
		{
			// Index 0 is used for North and index 1 for any other side, so the array needs two
			// sprites.
			background.sprite = ( RuntimeVars.playerSide == ESide.North ) ? backgroundSprites[0] : backgroundSprites[1];
			battleName.text = CampaignController.instance.CurrentBattle.battleSettings.BattleName;
			// Content is refreshed before base.Open, so it updates even when the window is already
			// open; while closed the window is hidden, so the content is looked up among hidden
			// objects too.
			GetComponentInChildren<UI.Shared.BattleProgress.RootController>(true).UpdateContent();
			base.Open( windowsController );
		}
	}
}
