/*
 * Spawn data for a general, a brigade subtype that adds a morale regeneration bonus. When built
 * from a template, it also rolls random corps skills for its officer. It takes no spawn slots,
 * does nothing on camp upload, and clears the officer's dead and wounded flags at the end of a
 * day. Serialization appends a version and the bonus after the brigade block.
 */
using System.IO;
using UnityEngine;

/// <summary>
///		General unit data for spawning.
/// </summary>
public sealed class GeneralModelInitData : BrigadeModelInitData, IGeneralDataProvider
{
	const ushort VERSION = 2;
	public float moraleRegenerationBonus;

	public GeneralModelInitData( ESide side ) : base( side, EUnitKind.General )
	{
		commandRadius = 450;
		moraleRegenerationBonus = 0.25f;
	}

	public GeneralModelInitData( GOAP.GeneralModel model ) : base( model )
	{
		moraleRegenerationBonus = model.moraleRegenerationBonus;
	}

	public GeneralModelInitData( GeneralModelInitData cloneObject ) : base( cloneObject )
	{
		moraleRegenerationBonus = cloneObject.moraleRegenerationBonus;
	}

	public GeneralModelInitData( BrigadeTemplate template ) : base( template )
	{
		moraleRegenerationBonus = template.moraleRegenerationGeneralBonus;
		if( officer != null )
		{
			// One roll per rank at or above the corps minimum. For example, an officer two ranks
			// above it gets three rolls from tiers 0, 1 and 2, and a rank below it gets none.
			int rankCount = Mathf.Max( (int)officer.Rank - (int)Config.gameSettings.officer.minRank.corps + 1, 0 );
			for( int i = 0; i < rankCount; i++ )
			{
				var skills = Config.gameSettings.officer.corpsSkills[ i ].skills;
				int skillCount = skills.Length;
				// Empty tiers are skipped. Random.Range with integers excludes the upper bound, so
				// the index stays inside the array.
				if( skillCount > 0 )
				{
					officer.corpsSkills.Add( skills[ Random.Range( 0, skillCount ) ] );
				}
			}
		}
	}

	public GeneralModelInitData( BinaryReader r ) : base( r )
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
		return new GOAP.GeneralModel( this );
	}

	public override void UpdateSkills( IGeneralDataProvider general = null )
	{
		// The argument is ignored; the general always passes itself as the general source.
		base.UpdateSkills( this );
	}

	public override UnitModelInitData CloneUnit()
	{
		return new GeneralModelInitData( this );
	}

	public override BrigadeModelInitData CloneBrigade()
	{
		return new GeneralModelInitData( this );
	}

	public override void UploadToCamp(){}

	public override void FinishDayActions()
	{
		officer.dead = false;
		officer.wounded = false;
	}

	public override EUnitType Type
	{
		get{ return EUnitType.General; }
	}

	public override int SpawnSlotsCount
	{
		get{ return 0; }
	}

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		w.Write( VERSION );
		w.Write( moraleRegenerationBonus );
	}

	void LoadCurrent( BinaryReader r )
	{
		moraleRegenerationBonus = r.ReadSingle();
	}
}
