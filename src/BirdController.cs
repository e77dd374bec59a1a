/*
 * Spawns a bird effect at most once per 1000-unit grid cell. PostEvent maps a world position to a
 * cell in the 100×100 played array and marks it. PlayEffect then instantiates the birdEffect
 * prefab 300 units above the position, unless the mission started less than 10 seconds ago.
 */
using Sound;
using UnityEngine;

public class BirdController : MonoBehaviour
{
	public GameObject birdEffect;
	BirdEffect[] pool;

	public static BirdController instance;

	public bool[,] played = new bool[100, 100];

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}

		Init();
	}

	void Init()
	{
	}

	public void PostEvent(Vector3 position)
	{
		// The cell index counts 1000-unit steps down from 50000: x = 20000 gives (50000 - 20000) /
		// 1000 = 30, and x = -49999 gives 99.
		int x = (int)((50000 - position.x) / 1000);
		int z = (int)((50000 - position.z) / 1000);
		if (x >= 100 || z >= 100)
		{
			Debug.LogError("Out of index of bird covering " + position + " " + x + "," + z);
			return;
		}
		if (played[x, z] == false)
		{
			// The cell is marked before PlayEffect runs, so a cell posted in the mission's first
			// 10 seconds stays marked and never plays later.
			played[x, z] = true;
			PlayEffect(position);
		}
	}

	void PlayEffect(Vector3 position)
	{
		if (BattleLogic.instance.missionManager.TimeSinceMissionStart < 10)
			return;
		Instantiate(birdEffect, new Vector3(position.x, position.y + 300, position.z), default(Quaternion));
	}
}
