/*
 * Keeps the list of active objective points, refreshes the top-panel objective display after the
 * base UpdateList, and runs ManualUpdate on each active point from Update.
 */
namespace MapPoint
{
	public sealed class ObjectivesManager : Manager<ObjectivesManager, ObjectivePoint, ObjectiveData>
	{
		internal override void UpdateList()
		{
			base.UpdateList();
			BattleUIController.instance.pages.general.topPanel.objectivePoints.Refresh();
		}
		
		public void AddObjectivePoint(ObjectivePoint objectivePoint)
		{
			activePoints.Add(objectivePoint);
		}

		public void RemoveObjectivePoint(ObjectivePoint objectivePoint)
		{
			activePoints.Remove(objectivePoint);
		}

		public void Update()
		{
			for (int i = activePoints.Count - 1; i >= 0; i--)
			{
				activePoints[i].ManualUpdate();
			}
		}
	}
}
