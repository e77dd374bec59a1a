/*
 * Spawn data for an infantry brigade, which adds no fields of its own to the brigade base. Its
 * constructors only pass through to the base. Its save block is just a version number with an
 * empty payload, which the stream constructor still checks and rejects if it differs.
 */
using System.IO;

/// <summary>
///		Infantry unit data for spawning.
/// </summary>
public sealed class InfantryModelInitData : BrigadeModelInitData, IInfantryDataProvider
{
	const ushort VERSION = 0;

	public InfantryModelInitData( ESide side ) : base( side, EUnitKind.Infantry ){}

	public InfantryModelInitData( GOAP.InfantryModel model ) : base( model ){}

	public InfantryModelInitData( InfantryModelInitData cloneObject ) : base( cloneObject ){}

	public InfantryModelInitData( BrigadeTemplate template ) : base( template ){}

	public InfantryModelInitData( BinaryReader r ) : base( r )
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
		return new GOAP.InfantryModel( this );
	}

	public override UnitModelInitData CloneUnit()
	{
		return new InfantryModelInitData( this );
	}

	public override BrigadeModelInitData CloneBrigade()
	{
		return new InfantryModelInitData( this );
	}

	public override EUnitType Type
	{
		get{ return EUnitType.Infantry; }
	}

	public override void Write( BinaryWriter w )
	{
		base.Write( w );
		// Writes only the version, and LoadCurrent reads nothing to match.
		w.Write( VERSION );
	}

	void LoadCurrent( BinaryReader r )
	{
	}
}
