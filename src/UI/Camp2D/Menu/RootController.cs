/*
 * Switches the camp menu between its normal, save, load and options panels through the State
 * property. The setter hides the panel of the old state before showing the one for the new state.
 * Show enters Normal and activates the menu. Hide returns to None and deactivates it.
 */
using UnityEngine;

namespace UI.Camp2D.Menu
{
	public class RootController : MonoBehaviour
	{
		public Normal.RootController	normalState;
		public Save.RootController		saveState;
		public Load.RootController		loadState;
		public Options.RootController	optionsState;

		/// <summary>
		/// Starts at None, the enum's default, so the first Show only activates the normal panel.
		/// </summary>
		EState						currentState;

		public enum	EState
		{
			None,

			Normal,
			Save,
			Load,
			Options,
		}

		public void		Show()
		{
			State = EState.Normal;

			gameObject.SetActive( true );
		}

		public void		Hide()
		{
			State = EState.None;

			gameObject.SetActive( false );
		}

		public EState	State
		{
			get
			{
				return currentState;
			}
			set
			{
				// Assigning the current state again does nothing, so a panel is never hidden and
				// re-shown by a repeated assignment.
				if ( value == currentState )
					return;

				switch ( currentState )
				{
				case EState.Normal:
					normalState.gameObject.SetActive( false );
					break;
				case EState.Save:
					// Leaving Save hides the shared save-game list found among the save panel's
					// children instead of deactivating the save panel object itself.
					saveState.GetComponentInChildren<Shared.SaveGame.RootController>().Hide();
					break;
				case EState.Load:
					loadState.gameObject.SetActive( false );
					break;
				case EState.Options:
					optionsState.gameObject.SetActive( false );
					break;
				}

				// The field changes between the two switches, so moving to None hides the old
				// panel and shows nothing.
				currentState = value;

				switch ( currentState )
				{
				case EState.Normal:
					normalState.gameObject.SetActive( true );
					break;
				case EState.Save:
					saveState.Show();
					break;
				case EState.Load:
					loadState.gameObject.SetActive( true );
					break;
				case EState.Options:
					optionsState.gameObject.SetActive( true );
					break;
				}
			}
		}

		public void	Destroy()
		{
		}
	}
}
