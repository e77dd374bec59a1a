/*
 * Shows a toggle for the battle camera mode. The button sprite follows CameraSwitcher's fixed or
 * free state, and the hover hint is rebuilt on every query, with $KEY replaced by the configured
 * view-mode key.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CameraSwitchElement : MonoBehaviour, iMouseHint {
	[SerializeField]
	private Image image;

	[SerializeField]
	private Sprite[] sprites;

	[SerializeField]
	private LocalizedString hintFree;

	[SerializeField]
	private LocalizedString hintFixed;

	#region iMouseHint impl

	public RectTransform HintGO {
		get {
			return UpdateHint();
		}
	}

	/// <summary>
	/// Writes into the shared text hint owned by BattleUIController and returns its transform. With
	/// no CameraSwitcher the hint is set to an empty string.
	/// </summary>
	private RectTransform UpdateHint() {
		MouseHint.TextHint textHint = BattleUIController.instance.mouseHint.textHint;
		string hint = string.Empty;
		if (CameraSwitcher.instance != null) {
			if (CameraSwitcher.instance.fixedState) {
				hint = hintFixed.ToString().Replace("$KEY", UserControlsController.currentConfig.viewMode.ToString());
			} else {
				hint = hintFree.ToString().Replace("$KEY", UserControlsController.currentConfig.viewMode.ToString());
			}
		}
		textHint.UpdateHint(hint, ESide.Any);
		return textHint.rectTransform;
	}

	#endregion

	private void Start() {
		if (CameraSwitcher.instance != null) {
			if (CameraSwitcher.instance.fixedState) {
				// Index 0 is the fixed-state sprite and index 1 the free-state one, so sprites
				// needs at least two entries.
				image.sprite = sprites[0];
			} else {
				image.sprite = sprites[1];
			}
		}
	}

	public void Switch() {
		if (CameraSwitcher.instance != null) {
			CameraSwitcher.instance.Switch();
			// The state is read after Switch, so the sprite matches the new mode.
			if (CameraSwitcher.instance.fixedState) {
				image.sprite = sprites[0];
			} else {
				image.sprite = sprites[1];
			}
			UpdateHint();
		}
	}
}
