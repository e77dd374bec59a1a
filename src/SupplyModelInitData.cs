/*
 * Spawn data for a supply brigade that tracks how much supply it carries, its capacity and a
 * per-second rate. The side-only constructor creates it empty, while the template constructor
 * creates it full. It may only spawn in a mission while it holds some supply. On camp upload, a
 * player-side unit passes its current stats to the matching camp brigade, while a unit of any
 * other side is removed from the player's brigades.
 */
using System.IO;
using UnityEngine;

/// <summary>
///		Supply data for spawning.
/// </summary>
public sealed class SupplyModelInitData : BrigadeModelInitData, ISupplyDataProvider
{
	const ushort VERSION = 0;
	public float currentSupplyCost;
	public float maxSupplyCost;
	public float supplyPerSecond;

	public SupplyModelInitData( ESide side ) : base( side, EUnitKind.Supply )
	{
		commandRadius = 450;
		maxSupplyCost = Config.gameSettings.unitSettings.supply.defaultSupplyCost;
		// Starts empty, so CanSpawnInMission returns false while currentSupplyCost stays at 0.
		currentSupplyCost = 0f;
		supplyPerSecond = 0.016f;
	}

	public SupplyModelInitData( GOAP.SupplyModel model ) : base( model )
	{
		currentSupplyCost = model.currentSupplyCost;
		maxSupplyCost = model.maxSupplyCost;
		supplyPerSecond = model.supplyPerSecond;
	}

	public SupplyModelInitData( SupplyModelInitData cloneObject ) : base( cloneObject )
	{
		currentSupplyCost = cloneObject.currentSupplyCost;
		maxSupplyCost = cloneObject.maxSupplyCost;
		supplyPerSecond = cloneObject.supplyPerSecond;
	}

	public SupplyModelInitData( BrigadeTemplate template ) : base( template )
	{
		// Starts full, with current supply equal to the template's capacity.
		currentSupplyCost = maxSupplyCost = template.supplyCost;
		supplyPerSecond = template.supplyPerSecond;
	}

	public SupplyModelInitData( BinaryReader r ) : base( r )
	{
		ushort ver = r.ReadUInt16();
		switch( ver )
		{
		case VERSION:
			LoadCurrent( r );
			break;
		default:
			throw new Save.NotSupportedVersion( "Not supported " + GetType() + " version "+ ver );
		}
	}

	public override GOAP.UnitModel CreateModel()
	{
		return new GOAP.SupplyModel( this );
	}
	
	public override UnitModelInitData CloneUnit()
	{
		return new SupplyModelInitData( this );
	}
	
	public override BrigadeModelInitData CloneBrigade()
	{
		return new SupplyModelInitData( this );
	}

	public override bool CanSpawnInMission{ get{ return base.CanSpawnInMission && currentSupplyCost > 0; } }

	public override void UploadToCamp()
	{
		// For the player's side, copies stats onto the camp brigade with the same id, then
		// recalculates its level and skills. If no such brigade exists, nothing is done.
		if( side == RuntimeVars.playerSide )
		{
			BrigadeModelInitData r = PlayerController.instance.GetBrigade( id );
			if( r != null )
			{
				r.currentData = currentData;
				r.level = UnitUtil.CalcBrigadeLevel( r );
				r.UpdateSkills();
			}
		}else{
			PlayerController.instance.RemoveBrigade( id );
		}
	}

	/// <summary>
	/// Supply units always report zero stars.
	/// </summary>
	public override int Stars{ get{ return 0; } }

	public override EUnitType Type
	{
		get{ return EUnitType.Supply; }
	}

	public override int SpawnSlotsCount
	{
		get{ return 0; }
	}

	public float CurrentSupplyCost
	{
		get{ return currentSupplyCost; }
	}

	public float MaxSupplyCost
	{
		get{ return maxSupplyCost; }
	}

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		w.Write( VERSION );
		// Three floats after the version, read back by LoadCurrent in this order.
		w.Write( currentSupplyCost );
		w.Write( maxSupplyCost );
		w.Write( supplyPerSecond );
	}

	void LoadCurrent( BinaryReader r )
	{
		currentSupplyCost = r.ReadSingle();
		maxSupplyCost = r.ReadSingle();
		supplyPerSecond = r.ReadSingle();
	}
}
