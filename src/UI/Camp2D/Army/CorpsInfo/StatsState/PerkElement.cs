/*
 * One perk slot on the corps stats view. A filled slot shows its perk's icon and a hint on hover;
 * an empty slot opens the perk selection window when left-clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class PerkElement : MouseOver, IPointerClickHandler, iMouseHint
	{
		public Image perkImg;

		private Skill.Template perk;

		#region IPointerClickHandler

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				SelectPerkWnd wnd = Camp2DUIController.instance.pages.army.corpsInfo.statsState.selectPerkWnd;
				// The window closes itself on outside actions unless they also hit openTransform,
				// so the opening slot is stored before the window is activated.
				wnd.openTransform = transform;
				wnd.gameObject.SetActive(true);

				if (CampSound.instance != null)
					CampSound.instance.Click();
			}
		}

#endregion

		public Skill.Template Perk
		{
			get { return perk; }
			set
			{
				if (perk == value)
					return;

				perk = value;
				// Only an empty slot stays enabled. Unity's event system skips disabled
				// components, so a slot holding a perk no longer reacts to clicks.
				enabled = perk == null;
				perkImg.overrideSprite = !enabled ? perk.image : null;
			}
		}

#region iMouseHint

		public RectTransform HintGO
		{
			get
			{
				// Empty slots show no hint.
				if (perk == null)
					return null;

				MouseHint.PerkHint perkHint = Camp2DUIController.instance.mouseHint.perkHint;
				perkHint.Init(perk);
				return perkHint.GetComponent<RectTransform>();
			}
		}

#endregion
	}
}
