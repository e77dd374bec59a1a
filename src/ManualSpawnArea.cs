/*
 * Spawn area that holds a brigade count and decides, through three overloads, whether a unit, a
 * division or a corps can still be spawned; a division or corps counts as available as soon as one
 * member does.
 */
using GOAP;
using UnityEngine;

public sealed class ManualSpawnArea : SpawnArea
{
	public int brigadesCount;

	public static void DestroySourceGameObjects()
	{
		var areas = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<ManualSpawnArea>();
		for (int i = areas.Length - 1; i >= 0; i--)
		{
			Destroy(areas[i].gameObject);
		}
	}

	/// <summary>
	/// Checks run in order: a unit already live in UnitManager is rejected, an id BattleController
	/// does not know is accepted, and a known unit must be alive, not yet spawned this day and, if
	/// it has supply init data, hold a positive supply cost.
	/// </summary>
	public static bool IsAvailableToSpawn(uint unitID)
	{
		if (MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(unitID) != null)
		{
			return false;
		}
		BattleUnit unitData = BattleController.instance.GetContainsUnit(unitID);
		if (unitData == null)
		{
			return true;
		}
		if (!unitData.isAlive || unitData.isSpawnedInDay)
		{
			return false;
		}
		SupplyModelInitData supplyInitData = unitData.initData as SupplyModelInitData;
		if (supplyInitData != null && supplyInitData.currentSupplyCost <= 0)
		{
			return false;
		}
		return true;
	}

	public static bool IsAvailableToSpawn(CorpsController corps)
	{
		if (IsAvailableToSpawn(corps.id))
		{
			return true;
		}
		for (int unitIdx = corps.units.Count - 1; unitIdx >= 0; unitIdx--)
		{
			if (IsAvailableToSpawn(corps.units[unitIdx]))
			{
				return true;
			}
		}
		for (int divIdx = corps.divisions.Count - 1; divIdx >= 0; divIdx--)
		{
			if (IsAvailableToSpawn(corps.divisions[divIdx]))
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsAvailableToSpawn(DivisionController division)
	{
		for (int brigadeIdx = division.units.Count - 1; brigadeIdx >= 0; brigadeIdx--)
		{
			if (IsAvailableToSpawn(division.units[brigadeIdx]))
			{
				return true;
			}
		}
		return false;
	}
}
