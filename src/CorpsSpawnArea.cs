/*
 * Spawn area with the same per-area settings as the campaign army spawn point plus a supply flag,
 * and a static helper that destroys the GameObject of each such area found under the current
 * mission.
 */
using I2.Loc;
using UnityEngine;

public sealed class CorpsSpawnArea : SpawnArea
{
	public bool useSpamPoints;

	public float fireTime;

	public Transform target;

	public bool enforceSupply;

	[SerializeField]
	private LocalizedString message;

	[Range(0, 1)]
	public float count = 1;

	public Vector2 range = new Vector2(0, 99);

	public string Message
	{
		get
		{
			return message;
		}
	}

	public static void DestroySourceGameObjects()
	{
		var spawnAreas =
			BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<CorpsSpawnArea>();
		for (int i = spawnAreas.Length - 1; i >= 0; i--)
		{
			Destroy(spawnAreas[i].gameObject);
		}
	}
}
