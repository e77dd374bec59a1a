/*
 * Apply maps each marker found under the root to the player corps saved at its index in the
 * multi-day data, stores that corps in the same mission slot, then removes only the marker
 * component.
 */
using GOAP;
using MapPoint;
using UnityEngine;

public class PreviousDayCorps : MonoBehaviour
{
	[Range(0, 10)]
	public int index;

	public static void Apply(GameObject rootObject)
	{
		var points = rootObject.GetComponentsInChildren<PreviousDayCorps>();
		for (int i = points.Length - 1; i >= 0; i--)
		{
			var point = points[i];
			int index = point.index;
			var corps = ArmyOrderController.instance.GetCorps(RuntimeVars.playerSide, MultiDayController.instance.data.missionManagerData.playerCorps[index]);
			BattleLogic.instance.missionManager.playerCorps[index] = corps;
			Destroy(point);
		}
	}
}
