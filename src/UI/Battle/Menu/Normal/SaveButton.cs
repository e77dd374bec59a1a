/*
 * Save button on the battle menu's Normal page, interactable only while the current mission is
 * active. While the mission is inactive, the hover hint explains why; while it is active, HintGO
 * returns null and no tooltip appears. Clicking plays the click sound and switches the menu to its
 * Save state.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Menu.Normal {
	public class SaveButton : MonoBehaviour, iMouseHint {
		[SerializeField] private Button button;

		public RectTransform HintGO {
			get {
				string text = GetTextHint();

				if (string.IsNullOrEmpty(text)) {
					return null;
				}

				MouseHint.TextHint tooltip = MonoBehaviourSingleton<BattleUIController>.instance.mouseHint.textHint;
				tooltip.UpdateHint(text, ESide.Any);
				return tooltip.rectTransform;
			}
		}

		public void UpdateInteractable() {
			// The Normal page calls this in its OnEnable, so the state matches the moment the page
			// was shown.
			button.interactable = IsSaveAvailable;
		}

		private bool IsSaveAvailable {
			get {
				if (!BattleLogic.instance.missionManager.CurrentMission.Active) {
					return false;
				}
				return true;
			}
		}

		private string GetTextHint() {
			if (!BattleLogic.instance.missionManager.CurrentMission.Active) {
				return "Not inside battle";
			}

			return null;
		}
		
		[UsedImplicitly]
		public void OnClick() {
			GlobalSoundManager.instance.PlayClickEffect();
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Save;
		}
	}
}
