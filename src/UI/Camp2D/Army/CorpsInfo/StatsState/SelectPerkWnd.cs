/*
 * Perk selection window for the corps commander, opened from an empty perk slot. UpdateContent
 * sets every rank group from the configured corps skill levels and the officer's assigned perks,
 * and picks in the groups call it again so later levels unlock in order. OnAssignClick adds the
 * picked perks to the officer, then refreshes the stats view, the corps skills and the corps list
 * entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class SelectPerkWnd : MonoBehaviour
	{
		[SerializeField] private SelectPerkGroup[] groups;
		[SerializeField] private Button assignButton;
		[NonSerialized] public Transform openTransform;

		private GOAP.UnitOfficer officer;

		private void OnEnable()
		{
			// Captured once per opening; UpdateContent and OnAssignClick both use this officer.
			officer = Camp2DUIController.instance.pages.army.corpsInfo.corps.Commander.officer;
			UpdateContent();
		}

		public void UpdateContent()
		{
			// Assign becomes available as soon as any group has a pick.
			assignButton.interactable = false;
			for (int i = groups.Length - 1; i >= 0; i--)
			{
				if (groups[i].SelectedPerk != null)
				{
					assignButton.interactable = true;
					break;
				}
			}

			int skillsAvailable = Mathf.Max((int)officer.Rank - (int)Config.gameSettings.officer.minRank.corps + 1, 0);

			// Group i reads configured level i, so the config needs at least as many levels as
			// there are groups.
			GameSettings.OfficerSettings.SkillLevel[] perks = Config.gameSettings.officer.corpsSkills;
			for (int i = groups.Length - 1; i >= 0; i--)
			{
				Skill.Template[] skills = perks[i].skills;

				Skill.Template selectedPerk = i >= officer.corpsSkills.Count ? null : officer.corpsSkills[i];
				// A level is pickable when it is unassigned, unlocked by rank, and either the
				// first unassigned level or right after a level with a pick. With 1 assigned perk
				// and 3 unlocked, group 1 is pickable and group 2 only once group 1 has a pick. At
				// i == 0 the assigned count must be 0, so the equality test holds and groups[-1]
				// is never read.
				bool interactable = i >= officer.corpsSkills.Count && i < skillsAvailable &&
				                    (i == officer.corpsSkills.Count || groups[i - 1].SelectedPerk != null);
				
				groups[i].Init(skills, selectedPerk, interactable);
			}
		}

		public void OnAssignClick()
		{
			GeneralModelInitData general = Camp2DUIController.instance.pages.army.corpsInfo.corps.Commander;
			// Adds picks in level order from the first unassigned level and stops at the first
			// level without a pick.
			for (int i = officer.corpsSkills.Count; i < groups.Length; i++)
			{
				if(groups[i].SelectedPerk == null)
					break;
				
				Skill.Template selectedPerk = groups[i].SelectedPerk.Perk;
				GAUtil.SendSkillSelected(general, selectedPerk);
				officer.corpsSkills.Add(selectedPerk);
			}

			gameObject.SetActive(false);
			CorpsInfo.RootController rootController = Camp2DUIController.instance.pages.army.corpsInfo;
			rootController.statsState.UpdateContent();
			rootController.corps.UpdateSkillsCamp();
			Camp2DUIController.instance.pages.army.corpsList.UpdateSelectedElement();
		}

		private void Update()
		{
			// Closes on an action outside both the window and the slot that opened it.
			if (UIUtil.CheckOutsideAction(transform) && UIUtil.CheckOutsideAction(openTransform))
				gameObject.SetActive(false);
		}
	}
}
