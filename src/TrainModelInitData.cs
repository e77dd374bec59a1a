/*
 * Spawn data for a train, made from a scene view's configuration, a live model, a copy or a save
 * stream. The view constructor sets every base field directly: artillery kind, an entity loaded by
 * side, and an ID reserved under the game object's name. It starts with full condition and morale,
 * all base stats at 100, and zero command radius and priority. Trains never spawn in a mission and
 * are left out of the unit list. Saving adds the input damage modifier after the version.
 */
using System.IO;
using UnityEngine;

/// <summary>
///		Train unit data for spawining.
/// </summary>
public sealed class TrainModelInitData : UnitModelInitData, ITrainDataProvider
{
	const ushort VERSION = 1;
	public float inputDamageModifier;

	public TrainModelInitData( GOAP.TrainModel model ) : base( model )
	{
		inputDamageModifier = model.InputDamageModifier;
	}

	public TrainModelInitData( TrainModelInitData cloneObject ) : base( cloneObject )
	{
		inputDamageModifier = cloneObject.inputDamageModifier;
	}

	public TrainModelInitData( GOAP.TrainView initData )
	{
		var modelConfig = initData.modelConfig;
		side = modelConfig.side;
		kind = EUnitKind.Artillery;
		entity = Entity.Load( side.ToString() + "Train" );

		maxHP = hp = modelConfig.hp;
		// Max and alive dots both come from the entity's view curve at full hp, so the train
		// starts undamaged.
		maxDots = aliveDots = Mathf.RoundToInt( entity.viewDependency.Evaluate( hp ) );
		inputDamageModifier = modelConfig.inputDamageModifier;
		weaponTemplate = modelConfig.weapon;
		position = initData.transform.position;
		rotation = initData.transform.eulerAngles.y;
		canCreateScout = false;
		strID = initData.gameObject.name;
		id = IDManager.instance.ReserveID( strID );
		level = 0;
		condition = 1f;
		morale = 1f;
		BaseUnitData data;
		data.stamina = 100f;
		data.efficiency = 100f;
		data.melee = 100f;
		data.firearms = 100f;
		data.morale = 100f;
		startData = currentData = data;
		ammunitionTotalCost = weaponTemplate.ammoCost;
		// Fire cost is the weapon's total ammo cost divided by its round count; for example, 90
		// over 30 rounds gives 3 per shot.
		ammunitionFireCost = ammunitionTotalCost / weaponTemplate.ammunition;
		ammunitionCurrentCost = ammunitionTotalCost;
		name = modelConfig.trainName;

		commandRadius = 0f;
		priority = 0f;
		totalInflictedDamage = 0f;
		heavyDamage = 0f;
		lightDamage = 0f;
	}

	public TrainModelInitData( BinaryReader r ) : base( r )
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
		return new GOAP.TrainModel( this ); 
	}
	
	public override UnitModelInitData CloneUnit()
	{
		return new TrainModelInitData( this );
	}

	public override bool CanSpawnInMission{ get{ return false; } }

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
		get{ return EUnitType.Train; }
	}

	public override bool DisplayInUnitsList{ get{ return false; } }

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		w.Write( VERSION );
		// LoadCurrent reads this single float right after the version check.
		w.Write( inputDamageModifier );
	}

	void LoadCurrent( BinaryReader r )
	{
		inputDamageModifier = r.ReadSingle();
	}
}
