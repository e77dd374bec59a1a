/*
 * Builds one goal group panel: a result title, a status sprite, and one row for each visible goal.
 * The "or" rows come first, followed by the "and" header and its rows. Rows are cloned from a
 * template that is destroyed at the end of Init, so Init can only work once per group.
 * UpdateContent then refreshes the rows that were created.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Shared.BattleProgress
{
	public class GoalGroup : MonoBehaviour
	{
		[SerializeField]
		private GameObject orHeader;
		[SerializeField]
		private GameObject andHeader;
		[SerializeField]
		private RectTransform elementPrefab;
		[SerializeField]
		private Image status;
		[SerializeField]
		private Sprite[] states;
		[SerializeField]
		private Text type;
		private List<GoalElement> elements;

		public void Init(MissionManager.Goal goalGroup)
		{
			elements = new List<GoalElement>();
			type.text = StaticKey.Shared.BattleResult(goalGroup.result).ToUpper();
			status.sprite = (goalGroup.State ? states[1] : states[0]);
			int num = goalGroup.orObjectives.Length;
			// When there are no or-objectives, the header is destroyed rather than hidden.
			if (num <= 0)
			{
				Object.Destroy(orHeader);
				orHeader = null;
			}
			else
			{
				for (int num2 = 0; num2 < num; num2++)
				{
					AddElement(goalGroup.orObjectives[num2]);
				}
			}
			num = goalGroup.andObjectives.Length;
			if (goalGroup.andObjectives.Length <= 0)
			{
				Object.Destroy(andHeader);
				andHeader = null;
			}
			else
			{
				// Moves the and-header below the or-rows already added, so the and-rows cloned
				// next appear under it.
				andHeader.transform.SetAsLastSibling();
				for (int num3 = 0; num3 < num; num3++)
				{
					AddElement(goalGroup.andObjectives[num3]);
				}
			}
			// The template is removed only after all clones are made, because AddElement
			// instantiates from it.
			Object.Destroy(elementPrefab.gameObject);
		}

		public void UpdateContent()
		{
			for (int num = elements.Count - 1; num >= 0; num--)
			{
				elements[num].UpdateContent();
			}
		}

		private void AddElement(BattleGoal.Base goal)
		{
			// Hidden goals get no row and so are never refreshed later.
			if (!goal.IsHidden)
			{
				RectTransform rectTransform = Object.Instantiate(elementPrefab);
				rectTransform.SetParent(elementPrefab.parent, false);
				GoalElement component = rectTransform.GetComponent<GoalElement>();
				elements.Add(component);
				component.Init(goal);
				rectTransform.gameObject.SetActive(true);
			}
		}
	}
}
