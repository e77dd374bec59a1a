/*
 * Modal confirmation window: Init sets the message, grows the window to fit it, and shows the
 * buttons named by the flags. Any button, or Escape, closes the window and then passes the chosen
 * button to the stored callback. CreateInstance builds a fresh window from a resource prefab.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.Window.Confirmation
{
	public class RootController : global::UI.Window
	{
		[SerializeField]
		private Vector2		minTextSize;

		[SerializeField]
		private Text		message;

		[SerializeField]
		private Button		okButton;

		[SerializeField]
		private Button		cancelButton;

		[SerializeField]
		private Button		yesButton;

		[SerializeField]
		private Button		noButton;

		[SerializeField]
		private Button		closeButton;

		private Action<EButton>	callback;

		public override void Close()
		{
			// The callback is cleared on close so it cannot fire for a later click.
			this.callback = null;
			base.Close();
		}

		public void Init(string message, EButton buttons, Action<EButton> callback)
		{
			this.message.text = message;

			TextGenerationSettings	generationSettings = this.message.GetGenerationSettings(this.minTextSize);
			RectTransform			rt = this.GetComponent<RectTransform>();
			// The height is the larger of the minimum and the text's preferred height at the
			// minimum width, plus 115 for the rest of the window; for example, a minimum of 60 and
			// text needing 90 gives 205.
			float					textSize = Mathf.Max(this.minTextSize.y, StringUtil.sharedTextGenerator.GetPreferredHeight(message, generationSettings));

			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textSize + 115);

			this.okButton.gameObject.SetActive((buttons & EButton.Ok) != 0);
			this.cancelButton.gameObject.SetActive((buttons & EButton.Cancel) != 0);
			this.yesButton.gameObject.SetActive((buttons & EButton.Yes) != 0);
			this.noButton.gameObject.SetActive((buttons & EButton.No) != 0);
			this.closeButton.gameObject.SetActive((buttons & EButton.Close) != 0);

			this.callback = callback;
		}
	
		public void OnOkClick()
		{
			this.ButtonClicked(EButton.Ok);
		}

		public void OnCancelClick()
		{
			this.ButtonClicked(EButton.Cancel);
		}

		public void OnYesClick()
		{
			this.ButtonClicked(EButton.Yes);
		}

		public void OnNoClick()
		{
			this.ButtonClicked(EButton.No);
		}

		public void OnCloseClick()
		{
			this.ButtonClicked(EButton.Close);
		}

		private void ButtonClicked(EButton button)
		{
			// Copied first because Close clears the field.
			Action<EButton>	temp = this.callback;

			this.Close();
			if (temp != null)
				temp(button);
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape prefers Cancel, then Close; if neither is shown, it does nothing.
				if (this.cancelButton.gameObject.activeSelf)
						this.ButtonClicked(EButton.Cancel);
				else if (this.closeButton.gameObject.activeSelf)
						this.ButtonClicked(EButton.Close);
			}
		}

		public static RootController CreateInstance()
		{
			GameObject	go = Resources.Load<GameObject>("GUI/Window/Confirmation");
			go = GameObject.Instantiate(go);
			return go.GetComponent<RootController>();
		}
	}
}
