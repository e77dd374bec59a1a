/*
 * In-battle menu window with four pages, shown one at a time through the State property. Open
 * saves the game speed, sets it to zero, and shows the Normal page. Close switches to None to hide
 * the current page, then restores the saved speed. Open must come before Close, or the restored
 * speed is whatever savedSpeed last held.
 */
using JetBrains.Annotations;
using UI.Battle.Menu.Load;
using UI.Battle.Menu.Normal;
using UI.Battle.Menu.Options;
using UI.Battle.Menu.Save;
using UnityEngine;

namespace UI.Battle.Menu {
	
	public sealed class RootController : global::UI.Window {
		public global::UI.Battle.Menu.Normal.RootController normalState;
		public global::UI.Battle.Menu.Save.RootController saveState;
		public global::UI.Battle.Menu.Load.RootController loadState;
		public global::UI.Battle.Menu.Options.RootController optionsState;

		public enum EState {
			None = 0,
			Normal = 1,
			Save = 2,
			Load = 3,
			Options = 4
		}

		private float savedSpeed;

		public override void Open(WindowsController windowsController) {
			// The speed is saved before it is zeroed, so a speed of 2 comes back as 2 on Close.
			savedSpeed = BattleLogic.instance.GameSpeed;
			BattleLogic.instance.GameSpeed = 0;
			State = EState.Normal;

			base.Open(windowsController);
		}

		public override void Close() {
			State = EState.None;

			base.Close();
			BattleLogic.instance.GameSpeed = savedSpeed;
		}

		/// <summary>
		/// This starts as None, because None is 0 and is therefore the enum's default.
		/// </summary>
		private EState currentState;

		public EState State {
			get { return currentState; }
			set {
				// Assigning the current state does nothing. The Save page is hidden through the
				// shared save-game view's Hide and shown through saveState.Show, not by toggling
				// its game object.
				if (value == currentState) {
					return;
				}
				switch (currentState) {
					case EState.Normal:
						normalState.gameObject.SetActive(false);
						break;
					case EState.Save:
						saveState.GetComponentInChildren<global::UI.Shared.SaveGame.RootController>().Hide();
						break;
					case EState.Load:
						loadState.gameObject.SetActive(false);
						break;
					case EState.Options:
						optionsState.gameObject.SetActive(false);
						break;
				}

				currentState = value;

				switch (currentState) {
					case EState.Normal:
						normalState.gameObject.SetActive(true);
						break;
					case EState.Save:
						saveState.Show();
						break;
					case EState.Load:
						loadState.gameObject.SetActive(true);
						break;
					case EState.Options:
						optionsState.gameObject.SetActive(true);
						break;
				}
			}
		}
	}
}
