/*
 * Artillery brigade init data that adds nothing to the brigade base beyond fixing the artillery
 * kind and type, building a GOAP.ArtilleryModel from itself and cloning into a new instance. Its
 * save block is the base block followed by its own version number 0, with no further data.
 */
using System.IO;


public sealed class ArtilleryModelInitData : BrigadeModelInitData, IArtilleryDataProvider
{
	private	const	ushort						VERSION						= 0;
	
	public ArtilleryModelInitData(ESide side) : base(side, EUnitKind.Artillery) {}
	
	public ArtilleryModelInitData(GOAP.ArtilleryModel model) : base(model) {}
			
	public ArtilleryModelInitData(ArtilleryModelInitData cloneObject) : base(cloneObject) {}
	
	public ArtilleryModelInitData(BrigadeTemplate template) : base(template) {}
	
	/// <summary>
	/// The base constructor has already read the brigade block, so the stream sits at this class's
	/// version. The order must match Write.
	/// </summary>
	public ArtilleryModelInitData(BinaryReader r) : base(r)
	{
		ushort v = r.ReadUInt16();
		
		switch(v)
		{
			case VERSION:
			LoadCurrent(r);
			break;
			default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
		}
	}
	
	public override GOAP.UnitModel CreateModel()								{ return new GOAP.ArtilleryModel(this); }
	public override UnitModelInitData CloneUnit()								{ return new ArtilleryModelInitData(this); }
	public override BrigadeModelInitData CloneBrigade()									{ return new ArtilleryModelInitData(this); }
	
	public override EUnitType Type																{ get { return EUnitType.Artillery; } }
	
	public override void		Write(BinaryWriter w)
	{
		base.Write(w);
		w.Write(VERSION);
	}
	/// <summary>
	/// Version 0 carries no fields, so nothing is read.
	/// </summary>
	void LoadCurrent(BinaryReader r) {}
}
