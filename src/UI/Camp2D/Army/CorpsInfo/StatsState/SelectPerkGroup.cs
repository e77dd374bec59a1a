/*
 * One rank level of the perk selection window: a row of perk icons pooled from elementPrefab, a
 * rank badge tinted by whether the level is usable, and the one selected icon of the row.
 * SelectPerkWnd calls Init for every level on each refresh. Icons report clicks through
 * SelectedPerk, which highlights the choice and, on a first choice, asks the window to refresh so
 * the next level can unlock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class SelectPerkGroup : MonoBehaviour
	{
		[SerializeField] private RectTransform elementPrefab;
		[SerializeField] private Image rankImg;
		[SerializeField] private EOfficerRank rank;
		[SerializeField] private Color availableColor;
		[SerializeField] private Color disabledColor;

		private SelectPerkElement selectedElement;

		private List<SelectPerkElement> elements = new List<SelectPerkElement>();

		#region UI

		private void Awake()
		{
			rankImg.sprite = OfficerTemplate.GetRankImage(rank, RuntimeVars.playerSide);
		}

		public void Init(Skill.Template[] skills, Skill.Template assignedSkill, bool interactable)
		{
			int i = 0;
			int count = skills.Length;
			// The badge looks available when the level can still be picked or already holds a
			// perk.
			bool anyInteractable = interactable || assignedSkill != null;

			rankImg.color = anyInteractable ? availableColor : disabledColor;

			for (; i < count; i++)
			{
				SelectPerkElement element;
				// Pooled icons are reused first, and a new one is cloned only when the row needs
				// more than it has.
				if (i < elements.Count)
					element = elements[i];
				else
					element = AddElement();

				element.gameObject.SetActive(true);

				Skill.Template perk = skills[i];
				SelectPerkElement.EState state;
				// A pickable level shows every icon Available. An unpickable level with no
				// assigned perk shows them Disabled. Otherwise the assigned perk shows as Assigned
				// and the rest as Blocked.
				if (interactable)
					state = SelectPerkElement.EState.Available;
				else if (assignedSkill == null)
					state = SelectPerkElement.EState.Disabled;
				else if (perk == assignedSkill)
					state = SelectPerkElement.EState.Assigned;
				else
					state = SelectPerkElement.EState.Blocked;

				element.Init(perk, state);
			}

			// Hides pooled icons beyond this level's perk count.
			for (; i < elements.Count; i++)
				elements[i].gameObject.SetActive(false);
		}

#endregion

		public SelectPerkElement SelectedPerk
		{
			get { return selectedElement; }
			set
			{
				if (selectedElement == value)
					return;
				// True only when going from no selection to a selection; switching or clearing
				// does not refresh the window.
				bool wasNull = selectedElement == null && value != null;

				if (selectedElement != null)
					selectedElement.Selected = false;
				selectedElement = value;
				if (selectedElement != null)
					selectedElement.Selected = true;

				if (wasNull)
					Camp2DUIController.instance.pages.army.corpsInfo.statsState.selectPerkWnd.UpdateContent();
			}
		}

		private SelectPerkElement AddElement()
		{
			RectTransform element = Instantiate(elementPrefab);
			// Clones are placed beside the prefab under the same parent; passing false keeps their
			// local layout values.
			element.SetParent(elementPrefab.parent, false);
			SelectPerkElement selectElement = element.GetComponent<SelectPerkElement>();
			elements.Add(selectElement);
			return selectElement;
		}

		private void OnDisable()
		{
			// Clears the selection so the level starts with no pick the next time it is enabled.
			SelectedPerk = null;
		}
	}
}
