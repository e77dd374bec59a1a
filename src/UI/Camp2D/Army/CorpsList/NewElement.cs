/*
 * The new-corps entry at the end of the corps list. Selecting it initialises and shows the
 * new-corps page and deselecting it hides that page. Its selected state is whether that page is
 * active. Hovering shows a localized text hint.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Camp2D.Army.CorpsList
{
	public class NewElement : MonoBehaviour, IPointerClickHandler, iMouseHint, iSelectable
	{
		#region IPointerClickHandler

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				Camp2DUIController.instance.pages.army.corpsList.SelectedElement = this;
		}

#endregion

#region iMouseHint

		public RectTransform HintGO
		{
			get
			{
				MouseHint.TextHint textHint = Controller.Current.StandartHints.textHint;
				textHint.UpdateHint(I2.Loc.ScriptLocalization.Get("Camp/Army/CorpsList/NewElementHint"), ESide.Any);

				return textHint.rectTransform;
			}
		}

#endregion

		#region iSelectable

		public bool Selected
		{
			get { return Camp2DUIController.instance.pages.army.corpsNew.gameObject.activeSelf; }
			set
			{
				CorpsNew.RootController cnc = Camp2DUIController.instance.pages.army.corpsNew;
				if (value)
					cnc.Init();
				cnc.gameObject.SetActive(value);
			}
		}

#endregion
	}
}
