/*
 * Defines a brigade as an editor asset that holds its base stats and builds runtime data from
 * them. The stat properties return the serialized fields directly. BrigadeInitData picks the
 * init-data class from the entity's unit kind. InitBattleController reuses a battle unit already
 * registered under the reserved ID, or creates and registers a new one. Both it and SaveInCamp
 * then call CreateHistoricalOrder, which places the brigade in the corps and division structure
 * listed in the game settings' historical corps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "Brigade", menuName = "Asset/Unit/Brigade")]
public class BrigadeTemplate : UnitTemplate
{
	public const int MAX_LEVEL = 3;

	public const float MAX_STAMINA = 100;

	public const float MAX_EFFICIENCY = 100;

	public const float MAX_MELEE = 100;
	public const float MAX_FIREARMS = 100;
	public const float MAX_MORALE = 100;

	public OfficerTemplate historicalOfficer;

	public override float HP
	{
		get { return hp; }
	}

	public override float Efficiency
	{
		get { return efficiency; }
	}

	public override float Morale
	{
		get { return morale; }
	}

	public override float Melee
	{
		get { return melee; }
	}

	public override float Firearms
	{
		get { return firearms; }
	}

	public override float Stamina
	{
		get { return stamina; }
	}

	public override float Priority
	{
		get { return priority; }
	}

	public float supplyPerSecond;
	public float hp = 100;

	/// <summary>
	/// Range attributes only limit the Inspector slider to 0..100; values set from code are not
	/// clamped.
	/// </summary>
	[Range(0, MAX_EFFICIENCY)]
	public float efficiency = 1;

	[Range(0, MAX_MORALE)]
	public float morale = 1;

	[Range(0, MAX_MELEE)]
	public float melee = 8;

	[Range(0, MAX_FIREARMS)]
	public float firearms = 8;

	[Range(0, MAX_STAMINA)]
	public float stamina = 50;

	public float priority = 100;
	public float supplyCost = 10000;

	public float supplyRadius = 250;
	public float commandRadiusRange = 250;
	public float moraleRegenerationGeneralBonus = 0.25f;
	/// <summary>
	/// Only General and Supply kinds have a radius: generals use commandRadiusRange, supply units
	/// use supplyRadius, and every other kind gets 0.
	/// </summary>
	public override float CommandRadius
	{
		get
		{
			switch (entity.properties.kind)
			{
				case EUnitKind.General:
					return commandRadiusRange;
				case EUnitKind.Supply:
					return supplyRadius;
				default:
					return 0;
			}
		}
	}

	/// <summary>
	/// ID of the scout split from this brigade: StrId "A" gives "AScout". Contains accepts it only
	/// when CanCreateScout holds, that is, for infantry.
	/// </summary>
	public string ScoutStrID { get { return StrId + "Scout"; } }

	/// <summary>
	/// Adds the brigade to the player's list only when none with this StrId exists, so repeated
	/// calls neither duplicate it nor place it in the order again.
	/// </summary>
	public override void SaveInCamp()
	{
		{
			if (PlayerController.instance.GetBrigade(StrId) == null)
			{
				PlayerController.instance.AddBrigade(BrigadeInitData);
				CreateHistoricalOrder();
			}
		}
	}

	public override bool Contains(string strID)
	{
		if (strID == StrId)
			return true;
		if (CanCreateScout && strID == ScoutStrID)
			return true;
		return false;
	}

	/// <summary>
	/// Creates or reuses the battle unit, then passes its ID and both lists to
	/// BattleController.AddBrigade.
	/// </summary>
	public override void AddUnits(List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits)
	{
		{
			var newUnit = InitBattleController();
			BattleController.instance.AddBrigade(newUnit.initData.ID, oldUnits, newUnits);
		}
	}

	/// <summary>
	/// Returns the battle unit for this brigade. It creates, registers and places the unit in the
	/// historical order only when BattleController holds no unit for the reserved ID.
	/// </summary>
	public BattleUnit InitBattleController()
	{
		var newUnit = BattleController.instance.GetContainsUnit(IDManager.instance.ReserveID(StrId));
		if (newUnit == null)
		{
			BrigadeModelInitData brigadeInitData = BrigadeInitData;
			newUnit = new BattleUnit(brigadeInitData);
			BattleController.instance.AddUnit(newUnit);
			if (RuntimeVars.startMode == EStartMode.HistoricalBattle && newUnit.initData.Side == RuntimeVars.playerSide)
			{
				// Add playerside units to armies so if mission is cancelled, 
				// they return to campaign with whatever state they were.
				PlayerController.instance.AddBrigade(brigadeInitData);
			}
			CreateHistoricalOrder();
		}
		return newUnit;
	}

	/// <summary>
	/// Searches the historical corps of this brigade's side, starting from the last entry. A match
	/// on a corps ID only makes sure the corps exists. A match among the corps' direct units adds
	/// the brigade's ID to the corps. A match inside a division creates that division's controller
	/// if needed and adds the ID there. The first match ends the search, so a brigade listed in
	/// several corps is placed only under the last one. Within a corps, direct units are checked
	/// before divisions.
	/// </summary>
	void  CreateHistoricalOrder()
	{
		string brigadeID = StrId;
		uint brigadeUintID = IDManager.instance.ReserveID(brigadeID);
		ESide side = entity.properties.side;
		PredefinedCorps[] corpsArray = Config.gameSettings.historicalCorps;
		for (int i = corpsArray.Length - 1; i >= 0; i--)
		{
			PredefinedCorps corps = corpsArray[i];
			if (corps.Side != side)
				continue;
			string corStrID = corps.StrID;
			if (corStrID == brigadeID)
			{
				ArmyOrderController.instance.GetCorpsOrCreate(side, corStrID);
				return;
			}
			for (int j = corps.units.Length - 1; j >= 0; j--)
			{
				if (corps.units[j].StrId == brigadeID)
				{
					var corpsData = ArmyOrderController.instance.GetCorpsOrCreate(side, corStrID);
					// Sometimes brigade can be placed several times in different divisions. 
					if (corpsData.Contains(brigadeUintID) == false)
					{
						corpsData.units.Add(brigadeUintID);
					}
					return;
				}
			}
			for (int j = corps.divisions.Length - 1; j >= 0; j--)
			{
				var div = corps.divisions[j];
				for (int k = div.brigades.Length - 1; k >= 0; k--)
				{
					var bri = div.brigades[k];
					if (bri.StrId == brigadeID)
					{
						var corpsData = ArmyOrderController.instance.GetCorpsOrCreate(side, corStrID);
						var divData = corpsData.GetDivision(div.StrId);
						if (divData == null)
						{
							// The new controller is kept on the corps, so later brigades of the
							// same division find it through GetDivision instead of creating
							// another.
							divData = new DivisionController(div);
							corpsData.divisions.Add(divData);
						}
						if (divData.Contains(brigadeUintID) == false)
						{
							divData.units.Add(brigadeUintID);
						}
						return;
					}
				}
			}
		}
	}

	public override OfficerTemplate Officer
	{
		get
		{
			return historicalOfficer;
		}
	}

	/// <summary>
	/// Builds a new init-data object on each call; a kind without a case here throws.
	/// </summary>
	public BrigadeModelInitData BrigadeInitData
	{
		get
		{
			switch (entity.properties.kind)
			{
				case EUnitKind.Supply:
					return new SupplyModelInitData(this);
				case EUnitKind.General:
					return new GeneralModelInitData(this);
				case EUnitKind.Cavalry:
					return new CavalryModelInitData(this);
				case EUnitKind.Artillery:
					return new ArtilleryModelInitData(this);
				case EUnitKind.Infantry:
					return new InfantryModelInitData(this);
				case EUnitKind.Skirmish:
					return new SkirmisherModelInitData(this);
				default:
					throw new Exception("Unknown unit kind: " + entity.properties.kind);
			}
		}
	}
}
