/*
 * Asset for a player-built battle: localized name and description, camp settings for each side in
 * normal and custom form, and the historical battles it can draw on.
 */
using System;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "OwnBattle", menuName = "Asset/Own Battle")]
public class OwnBattleSettings : ScriptableObject
{

	public HistoricalBattleSettings[] historicalBattle;

	[SerializeField]
	LocalizedString battleName;

	[SerializeField]
	LocalizedString battleDescription;

	public string BattleName { get { return battleName; } }

	public string BattleDescription { get { return battleDescription; } }

	[HideInInspector]
	public bool customScenario;

	public CampSettings GetSideCamp(ESide side)
	{
		// customScenario switches both sides to their custom camps; any side other than North or
		// South throws.
		switch (side)
		{
			case ESide.North:
				return customScenario ? northCampCustom : northCamp;
			case ESide.South:
				return customScenario ? southCampCustom : southCamp;
			default:
				throw new Exception("Unknown side " + side);
		}
	}
	public CampSettings northCamp;
	public CampSettings southCamp;

	public CampSettings northCampCustom;
	public CampSettings southCampCustom;

    public HistoricalBattleSettings HistoricalBattle
    {
        get
        {
            // Picks again on each read; the integer Random.Range excludes its upper bound, so any
            // index from 0 to Length-1 can come out. The array must hold at least one battle.
            return historicalBattle[UnityEngine.Random.Range(0, historicalBattle.Length)];
        }
    }
}
