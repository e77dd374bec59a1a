/*
 * Spawn data for a scout detachment split off from a brigade, or restored from a model, a copy or
 * a save stream. The brigade constructor moves part of the owner's strength into the scout and
 * subtracts it from the owner, so it must run only once per split. The scout keeps the owner's ID
 * in ownerUnitID. It also holds its own officer object, which is saved behind a presence flag.
 */
using System.IO;
using UnityEngine;

/// <summary>
///		Scouting unit data for spawning..
/// </summary>
public sealed class ScoutModelInitData : UnitModelInitData, IScoutDataProvider
{
	const ushort VERSION = 1;
	public uint ownerUnitID;
	GOAP.UnitOfficer officer;

	public ScoutModelInitData( GOAP.ScoutModel model ) : base( model )
	{
		ownerUnitID = model.ownerUnitID;
		officer = model.officer;
	}

	public ScoutModelInitData( BrigadeModelInitData initData )
	{
		ownerUnitID = initData.id;
		// A separate officer object is built from the brigade's officer, or left null when the
		// brigade has none.
		officer = ( initData.officer != null ) ? new GOAP.UnitOfficer( initData.officer ) : null;
		if( string.IsNullOrEmpty( initData.strID ) ){
			strID = initData.strID;
		}else{
			strID = initData.strID + "Scout";
		}
		id = initData.scoutId;
		side = initData.side;
		kind = EUnitKind.Skirmish;
		entity = Entity.Load( side + kind.ToString() );

		// Placed 20 units ahead of the brigade along its facing; the yaw in degrees rotates the
		// forward vector about the vertical axis.
		position = initData.position + ( Quaternion.Euler( 0f, initData.rotation, 0f ) * Vector3.forward * 20f );
		rotation = initData.rotation;
		// Size is the brigade's hp scaled by a config curve of its fill ratio. For example, hp
		// 1000 out of a 2000 maximum evaluates the curve at 0.5, and a result of 0.1 gives a 100
		// hp scout.
		hp = maxHP = initData.hp * Config.gameSettings.other.skirmishersCreationSizeDependency.Evaluate( initData.hp / initData.Entity.createSettings.hp.max );
		aliveDots = maxDots = Mathf.RoundToInt( entity.viewDependency.Evaluate( hp ) );
		canCreateScout = false;
		level = initData.level;
		condition = initData.condition;
		morale = initData.morale;
		startData = initData.startData;
		currentData = initData.currentData;
		ammunitionTotalCost = initData.ammunitionTotalCost;
		ammunitionCurrentCost = initData.ammunitionCurrentCost;
		ammunitionFireCost = initData.ammunitionFireCost;
		weaponTemplate = initData.weaponTemplate;
		name = initData.Name + "'s Skirmishers";
		priority = initData.priority;

		// Runs after the scout's values are set, so the owner loses exactly the scout's hp, max hp
		// and dots, and can no longer create a scout.
		initData.hp -= hp;
		initData.maxHP -= maxHP;
		initData.aliveDots -= aliveDots;
		initData.canCreateScout = false;
	}

	public ScoutModelInitData( ScoutModelInitData cloneObject ) : base( cloneObject )
	{
		ownerUnitID = cloneObject.ownerUnitID;
		officer = ( cloneObject.officer != null ) ? new GOAP.UnitOfficer( cloneObject.officer) : null;
	}

	public ScoutModelInitData( BinaryReader r ) : base( r )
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
		return new GOAP.ScoutModel( this );
	}
	
	public override UnitModelInitData CloneUnit()
	{
		return new ScoutModelInitData( this );
	}

	public override GOAP.UnitOfficer Officer
	{
		get
		{
			return officer;
		}
	}

	public override float Command
	{
		get
		{
			return UnitUtil.CalcCommand( this );
		}
	}

	public override float MaxCommand
	{
		get
		{
			return UnitUtil.CalcMaxCommand( this );
		}
	}

	public override EUnitType Type
	{
		get{ return EUnitType.Scout; }
	}

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		w.Write( VERSION );
		w.Write( ownerUnitID );
		// A flag goes before the officer so LoadCurrent knows whether to read one.
		bool wr = officer != null;
		w.Write( wr );
		if( wr )
		{
			officer.Write( w );
		}
	}

	void LoadCurrent( BinaryReader r )
	{
		ownerUnitID = r.ReadUInt32();
		var ofc = r.ReadBoolean();
		if( ofc )
		{
			officer = new GOAP.UnitOfficer( r );
		}
	}
}
