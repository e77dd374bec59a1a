/*
 * Holds settings for a reinforcement move; Side reports the one side shared by the spawn point
 * units, and FireTime adds a delay to fireTime.
 */
using JetBrains.Annotations;
using UnityEngine;

public class UnitActionMove : MonoBehaviour
{
	public ReinforcementSpawnPoint[] spawnPoints;
	public EMovementMode movement = EMovementMode.Default;
	public bool useRetreatImage;
	public int maxDelayInSeconds = 300;
	public float fireTime;
	public I2.Loc.LocalizedString playerMessage;
	public I2.Loc.LocalizedString aiMessage;
	
	public ESide Side
	{
		// Scans spawn points from last to first, skipping empty ones; it returns ESide.MaxSize
		// when none has a unit, when the sides differ, or when the first one found is neither
		// North nor South.
		get
		{
			if (spawnPoints == null)
				return ESide.MaxSize;
			
			ESide side = ESide.MaxSize;
			
			for (int i = spawnPoints.Length - 1; i >= 0; i--)
			{
				var pnt = spawnPoints[i];
				if (pnt == null || pnt.unit == null)
					continue;
				
				if (side == ESide.MaxSize)
				{
					side = pnt.unit.entity.properties.side;
					if (side != ESide.North && side != ESide.South)
					{
						return ESide.MaxSize;
					}
				}
				else
				{
					if (side != pnt.unit.entity.properties.side)
					{
						return ESide.MaxSize;
					}
				}
			}
			
			return side;
		}
	}
	
	public float FireTime
	{
		// Adds RandomHelper.Range(0, maxDelayInSeconds) when randomness is on, and otherwise half
		// the maximum: fireTime 10 with a maximum of 300 gives 160.
		get
		{
			return fireTime + (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(0, maxDelayInSeconds) : maxDelayInSeconds / 2.0f);
		}
	}
}
