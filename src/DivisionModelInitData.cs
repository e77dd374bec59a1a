/*
 * Builds the spawn data for a division from a live model, from a list of its brigades, as a deep
 * copy, or from a save stream. The brigade-list constructor turns the member brigades into one
 * aggregate record. Positions are plain averages, stat fields are hit-point-weighted averages, and
 * damage totals are sums. Lookups by string or numeric ID check the division itself and then each
 * brigade. Serialization writes the base block, a version number and the brigade list, in that
 * order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///		Divisional unit data for spawning.
/// </summary>
public sealed class DivisionModelInitData : UnitModelInitData, IDivisionDataProvider
{
	/// <summary>
	/// Save format version. The stream constructor accepts only this exact value and throws for any
	/// other.
	/// </summary>
	const ushort VERSION = 2;
	public List<BrigadeModelInitData> brigades;

	public DivisionModelInitData( GOAP.DivisionModel model ) : base( model )
	{
		brigades = model.brigades;
	}

	/// <summary>
	/// Requires at least one brigade, because side, kind, weapon and the division lookup all come
	/// from the first one.
	/// </summary>
	public DivisionModelInitData( List<BrigadeModelInitData> brigades )
	{
		this.brigades = brigades;
		BrigadeModelInitData a = brigades[0];
		side = a.side;
		kind = a.kind;
		entity = Entity.Load( side + kind.ToString() + "Division" );

		var division = ArmyOrderController.instance.GetUnitDivision( side, a.id );
		strID = division.strID;
		id = division.id;
		canCreateScout = false;

		// Weighted fields are summed as value times brigade hp and divided by total hp afterwards.
		// For example, morale 0.8 at hp 300 and 0.4 at hp 100 gives (240 + 40) / 400 = 0.7.
		int c = brigades.Count;
		float exp = 0;
		for( int b = 0; b < c; b++ )
		{
			BrigadeModelInitData brigade = brigades[b];
			position += brigade.position;
			rotation += brigade.rotation;
			maxHP += brigade.maxHP;
			hp += brigade.hp;
			// The division can create a scout if any of its brigades can.
			canCreateScout |= brigade.canCreateScout;
			exp += UnitUtil.CalcUnitExperience( brigade ) * brigade.hp;
			condition += brigade.condition * brigade.hp;
			morale += brigade.morale * brigade.hp;
			startData += brigade.startData * brigade.hp;
			currentData += brigade.currentData * brigade.hp;
			ammunitionTotalCost += brigade.ammunitionTotalCost * brigade.hp;
			ammunitionCurrentCost += brigade.ammunitionCurrentCost * brigade.hp;
			ammunitionFireCost += brigade.ammunitionFireCost * brigade.hp;
			// Damage counters are totals, so they are summed and never divided.
			totalInflictedDamage += brigade.totalInflictedDamage;
			heavyDamage += brigade.heavyDamage;
			lightDamage += brigade.lightDamage;
		}
		// Dot counts come from the entity's view curve evaluated on the summed hp, not from adding
		// up the brigades' dots.
		aliveDots = Mathf.RoundToInt( entity.viewDependency.Evaluate( hp ) );
		maxDots = Mathf.RoundToInt( entity.viewDependency.Evaluate( maxHP ) );
		// Position and rotation are divided by the brigade count, so every brigade counts equally
		// whatever its hp.
		position /= c;
		rotation /= c;
		// Experience is also weighted by hp, so the level reflects the average experience per hit
		// point.
		level = UnitUtil.CalcBrigadeLevel( exp / hp );
		condition /= hp;
		morale /= hp;
		startData /= hp;
		currentData /= hp;
		ammunitionTotalCost /= hp;
		ammunitionCurrentCost /= hp;
		ammunitionFireCost /= hp;
		weaponTemplate = a.weaponTemplate;
		name = division.divisionUnitName;
		priority = 100;
	}

	/// <summary>
	/// Deep copy: each brigade is cloned through its own CloneBrigade override, so subtypes such as
	/// generals or supply keep their type in the copy.
	/// </summary>
	public DivisionModelInitData( DivisionModelInitData cloneObject ) : base( cloneObject )
	{
		int c = cloneObject.brigades.Count;
		brigades = new List<BrigadeModelInitData>( c );
		for( int b = 0; b < c; b++ )
		{
			brigades.Add( cloneObject.brigades[ b ].CloneBrigade() );
		}
	}

	public DivisionModelInitData( BinaryReader r ) : base( r )
	{
		// The base constructor has already read its block, so the next field must be this class's
		// version, matching the order used in Write.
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
		return new GOAP.DivisionModel( this );
	}

	public override bool Contains( string strID )
	{
		if( base.Contains( strID ) ){
			return true;
		}
		// Checks the division's own IDs first, then each brigade, and returns on the first match.
		for( int a = brigades.Count - 1; a >= 0; a-- )
		{
			if( brigades[ a ].Contains( strID ) ){
				return true;
			}
		}
		return false;
	}

	public override bool Contains( uint brigadeID )
	{
		if( base.Contains( brigadeID ) ){
			return true;
		}
		for( int a = brigades.Count - 1; a >= 0; a-- )
		{
			if( brigades[ a ].Contains( brigadeID ) ){
				return true;
			}
		}
		return false;
	}

	public override void AddContainsId( List<uint> ids )
	{
		base.AddContainsId( ids );
		int c = brigades.Count;
		for( int b = 0; b < c; b++ )
		{
			brigades[ b ].AddContainsId( ids );
		}
	}

	/// <summary>
	///		Call only if Contains( string strID ) == true
	/// </summary>
	public BrigadeModelInitData GetBrigade( string strID )
	{
		// Returns null when no brigade has this ID; the division's own ID is not matched here.
		for( int i = brigades.Count - 1; i >= 0; i-- )
		{
			if( brigades[ i ].strID == strID ){
				return brigades[ i ];
			}
		}
		return null;
	}

	/// <summary>
	///		Call only if Contains( brigadeID ) == true
	/// </summary>
	public BrigadeModelInitData GetBrigade( uint brigadeID )
	{
		for( int i = brigades.Count - 1; i >= 0; i-- )
		{
			if( brigades[ i ].id == brigadeID ){
				return brigades[ i ];
			}
		}
		return null;
	}

	public override UnitModelInitData CloneUnit()
	{
		return new DivisionModelInitData( this );
	}

	public override GOAP.UnitOfficer Officer
	{
		get
		{
			// Looked up from the army order controller by side and id on every access rather than
			// stored in this object.
			return ArmyOrderController.instance.GetDivision( entity.properties.side, id ).officer;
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
		get{ return EUnitType.Division; }
	}

	public override int SpawnSlotsCount
	{
		// One spawn slot per brigade.
		get{ return brigades.Count; }
	}

	/// <summary>
	/// Layout is the base block, the version, the brigade count as Int32, then each brigade;
	/// LoadCurrent reads the same sequence.
	/// </summary>
	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		w.Write( VERSION );
		int c = brigades.Count;
		w.Write( c );
		for( int b = 0; b < c; b++ )
		{
			w.Write( brigades[ b ] );
		}
	}

	void LoadCurrent( BinaryReader r )
	{
		int c = r.ReadInt32();
		brigades = new List<BrigadeModelInitData>( c );
		for( int b = 0; b < c; b++ )
		{
			brigades.Add( Extensions.ReadBrigadeModelInitData( r ) );
		}
	}
}
