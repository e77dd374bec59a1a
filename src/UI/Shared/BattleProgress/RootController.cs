/*
 * The first UpdateContent call builds up to three visible goal groups from the battle's mission
 * objectives, sets the panel width to fit them and destroys the template. Each later call only
 * refreshes the existing groups and marks the layout for rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.BattleProgress
{
	public class RootController : MonoBehaviour
	{
		[SerializeField]
		private RectTransform goalGroupPrefab;
		private List<GoalGroup> goalGroups;

		public void UpdateContent()
		{
			if (goalGroups == null)
			{
				MissionManager.Goal[] array = BattleLogic.instance.missionManager.battleObjectives;
				int num = array.Length;
				goalGroups = new List<GoalGroup>(num);
				for (int num2 = 0; num2 < num; num2++)
				{
					// At most three groups are built. Hidden goals are skipped and do not count
					// toward the cap.
					if (goalGroups.Count >= 3)
					{
						break;
					}
					MissionManager.Goal goal = array[num2];
					if (!goal.IsHidden)
					{
						RectTransform rectTransform = Object.Instantiate(goalGroupPrefab);
						rectTransform.SetParent(goalGroupPrefab.parent, false);
						GoalGroup component = rectTransform.GetComponent<GoalGroup>();
						goalGroups.Add(component);
						component.Init(goal);
						rectTransform.gameObject.SetActive(true);
					}
				}
				num = goalGroups.Count;
				(base.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((num > 2) ? 190 : 260) * num + (num - 1) * 2);
				Object.Destroy(goalGroupPrefab.gameObject);
				goalGroupPrefab = null;
			}
			else
			{
				for (int num3 = goalGroups.Count - 1; num3 >= 0; num3--)
				{
					goalGroups[num3].UpdateContent();
				}
			}
			LayoutRebuilder.MarkLayoutForRebuild(base.transform as RectTransform);
		}
	}
}
