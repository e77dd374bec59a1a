/*
 * Spawn data for a skirmisher brigade, which adds nothing to the brigade base. Its constructors
 * pass straight through. CloneUnit and CloneBrigade both return a new skirmisher, so copies keep
 * this subtype. The save block is a version number with an empty payload, still checked on load.
 */
using System.IO;

/// <summary>
///		Skirmisher unit data for spawning.
/// </summary>
public sealed class SkirmisherModelInitData : BrigadeModelInitData, ISkirmisherDataProvider
{
	const ushort VERSION = 0;

	public SkirmisherModelInitData( ESide side ) : base( side, EUnitKind.Skirmish ){}

	public SkirmisherModelInitData( GOAP.SkirmisherModel model ) : base( model ){}

	public SkirmisherModelInitData( SkirmisherModelInitData cloneObject ) : base( cloneObject ){}

	public SkirmisherModelInitData( BrigadeTemplate template ) : base( template ){}

	public SkirmisherModelInitData( BinaryReader r ) : base( r )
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
		return new GOAP.SkirmisherModel( this );
	}
	
	public override UnitModelInitData CloneUnit()
	{
		return new SkirmisherModelInitData( this );
	}

	public override BrigadeModelInitData CloneBrigade()
	{
		return new SkirmisherModelInitData( this );
	}

	public override EUnitType Type
	{
		get{ return EUnitType.Skirmisher; }
	}

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		// Only the version is written, and LoadCurrent reads nothing to match.
		w.Write( VERSION );
	}

	void LoadCurrent( BinaryReader r )
	{
	}
}
