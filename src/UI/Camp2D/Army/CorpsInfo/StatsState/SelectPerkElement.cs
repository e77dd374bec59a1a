/*
 * One selectable perk icon inside a perk group of the selection window. Init tints it by state and
 * enables it only when Available. A left click makes it its group's selected perk, and the group
 * then sets Selected to show the highlight.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class SelectPerkElement : MouseOver, IPointerClickHandler, iMouseHint, iSelectable
	{
		public enum EState
		{
			Blocked,
			Assigned,
			Available,
			Disabled
		}

		public Image perkImg;
		public Color blockedColor;
		public Color assignedColor;
		public Color availableColor;
		public Color disabledColor;
		public GameObject selectGO;

		private Skill.Template perk;

		#region IPointerClickHandler

		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
				GetComponentInParent<SelectPerkGroup>().SelectedPerk = this;
		}

#endregion

		/// <summary>
		/// Blocked, Assigned and Disabled leave the component disabled, so the event system sends
		/// it no clicks; only an Available icon can be picked.
		/// </summary>
		public void Init(Skill.Template perk, EState state)
		{
			this.perk = perk;
			perkImg.sprite = perk.image;
			switch (state)
			{
				case EState.Blocked:
					enabled = false;
					perkImg.color = blockedColor;
					break;

				case EState.Assigned:
					enabled = false;
					perkImg.color = assignedColor;
					break;

				case EState.Available:
					enabled = true;
					perkImg.color = availableColor;
					break;

				case EState.Disabled:
					enabled = false;
					perkImg.color = disabledColor;
					break;

				default:
					throw new Exception("Unknown state " + state);
			}
		}

#region iSelectable

		public bool Selected
		{
			get { return selectGO.activeSelf; }
			set
			{
				if (selectGO.activeSelf == value)
					return;
				selectGO.SetActive(value);
				// A selected icon is disabled so a repeat click does nothing; deselecting enables
				// it again.
				enabled = !value;
			}
		}

#endregion

		public Skill.Template Perk
		{
			get { return perk; }
		}

#region iMouseHint

		public RectTransform HintGO
		{
			get
			{
				MouseHint.PerkHint perkHint = Camp2DUIController.instance.mouseHint.perkHint;
				perkHint.Init(perk);
				return perkHint.GetComponent<RectTransform>();
			}
		}

#endregion
	}
}
