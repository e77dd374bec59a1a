/*
 * Asset for one historical battle: localized name and description, the scene with its marker, and
 * a prefab name and Steam ID for each side.
 */
using System;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "HistoricalBattle", menuName = "Asset/Historical Battle")]
public class HistoricalBattleSettings : ScriptableObject
{
	[SerializeField]
	LocalizedString battleName;

	[SerializeField]
	LocalizedString battleDescription;

	/// <summary>
	/// Each property turns its localized entry into text for the current language.
	/// </summary>
	public string BattleName { get { return battleName; } }

	public string BattleDescription { get { return battleDescription; } }

	public GameObject GetSidePrefab(ESide side)
	{
		// Resolves the side's prefab name through CampaignController.LoadLevelDataPrefab; an
		// unknown side throws before anything is loaded.
		return CampaignController.LoadLevelDataPrefab(GetSidePrefabName(side));
	}

	public string GetSidePrefabName(ESide side)
	{
		switch (side)
		{
			case ESide.North:
				return northPrefab;
			case ESide.South:
				return southPrefab;
			default:
				throw new Exception("Unknown side " + side);
		}
	}

	public string scene;
	public string northPrefab;
	public string southPrefab;
	public string sceneMarker;

	public string steamIDUnion;
	public string steamIDCSA;
}
