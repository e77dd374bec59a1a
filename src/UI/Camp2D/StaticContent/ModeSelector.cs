/*
 * Toggles the camp view between the battles pages and the strategic map. The State setter flips
 * both arrows and swaps the localized label. A click in Battles state opens the map and, if it has
 * never been filled, the enemy poster. A click in Map state returns to the page held in
 * battlesPages and sets the matching camp sound. While camp advice is shown and IsIgnored returns
 * false for checkSupply, a Battles click goes to the Army page and posts that advice instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Camp2D.StaticContent
{
	public class ModeSelector : MonoBehaviour, IPointerClickHandler, iMouseHint
	{
		[SerializeField]
		private RectTransform	leftArrow;
		[SerializeField]
		private RectTransform	rightArrow;
		[SerializeField]
		private Text			buttonName;
		public enum	EState
		{
			NotInitialized,
			Battles,
			Map,
		}

		/// <summary>
		/// Fills the shared text hint with this button's localized hint, then returns that hint's
		/// transform.
		/// </summary>
		public RectTransform HintGO
		{
			get
			{
				MouseHint.TextHint	textHint = Controller.Current.StandartHints.textHint;

				textHint.UpdateHint( I2.Loc.ScriptLocalization.Get( "Camp/StaticContent/ButtonModeHint" ), ESide.Any );

				return textHint.rectTransform;
			}
		}

		bool			posterActivated = false;

		EState			state = EState.NotInitialized;

		/// <summary>
		/// Not serialized, so it cannot be set in the inspector; it holds the page that a click in
		/// Map state returns to.
		/// </summary>
		[NonSerialized]
		public Camp2DUIController.EPage	battlesPages;

		public EState	State
		{
			get
			{
				return state;
			}
			set
			{
				// Assigning the current state again is ignored. NotInitialized is stored first and
				// then throws from the default case.
				if ( state == value )
					return;

				state = value;

				switch ( state )
				{
				case EState.Battles:
					// A y scale of -1 mirrors the arrows vertically, so in Map state they point
					// the other way.
					rightArrow.localScale = leftArrow.localScale = new Vector3( 1, 1, 1 );
					buttonName.text = I2.Loc.ScriptLocalization.Get( "Camp/StaticContent/ButtonBattlesMap" );
					break;
				case EState.Map:
					rightArrow.localScale = leftArrow.localScale = new Vector3( 1, -1, 1 );
					buttonName.text = I2.Loc.ScriptLocalization.Get( "Camp/StaticContent/ButtonArmyCamp" );
					break;
				default:
					throw new System.Exception( "Unknown state " + state );
				}
			}
		}

		public void	OnPointerClick( PointerEventData eventData )
		{
			if ( eventData.button == PointerEventData.InputButton.Left )
			{
				if ( state == EState.Battles )
				{
					if ( AdviceManagerCamp.instance != null && AdviceManagerCamp.instance.showAdvice ) 
					{
						if (AdviceManagerCamp.instance.IsIgnored("checkSupply"))
						{
							CampSound.instance.Paper ();
							CampSound.instance.SetState((int)CampSound.State.MAP);

							Camp2DUIController.instance.CurrentPage = Camp2DUIController.EPage.Map;

							// The poster opens with the map only until its Init has set
							// RuntimeVars.posterActivated.
							if (!RuntimeVars.posterActivated)
								Camp2DUIController.instance.windows.poster.Open(Camp2DUIController.instance.windowsController);
						}
						else 
						{
							Camp2DUIController.instance.CurrentPage = Camp2DUIController.EPage.Army;
							AdviceManagerCamp.instance.PostCampAdvice("checkSupply", false);
						}
					}
					else 
					{
						CampSound.instance.Paper ();
						CampSound.instance.SetState((int)CampSound.State.MAP);

						Camp2DUIController.instance.CurrentPage = Camp2DUIController.EPage.Map;

						if (!RuntimeVars.posterActivated)
							Camp2DUIController.instance.windows.poster.Open(Camp2DUIController.instance.windowsController);
					}
				}
				else
				{
					// Paper plays on every return. A page with no case below keeps the current
					// sound state.
					Camp2DUIController.instance.CurrentPage = battlesPages;

					CampSound.instance.Paper ();

					switch ( battlesPages )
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
			}
		}
	}
}
