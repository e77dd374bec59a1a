/*
 * Cavalry brigade init data on the brigade base, shaped like the artillery variant. It fixes the
 * cavalry kind and type, creates a GOAP.CavalryModel, clones itself, and saves the base block plus
 * an empty version-0 section. It also picks sprites that fall back to the side's cavalry entity.
 */
using System.IO;


public sealed class CavalryModelInitData : BrigadeModelInitData, ICavalryDataProvider
{
	private	const	ushort						VERSION						= 0;
	
	public CavalryModelInitData(ESide side) : base(side, EUnitKind.Cavalry) {}
	
	public CavalryModelInitData(GOAP.CavalryModel model) : base(model) {}
			
	public CavalryModelInitData(CavalryModelInitData cloneObject) : base(cloneObject) {}
	
	public CavalryModelInitData(BrigadeTemplate template) : base(template) {}
	
	/// <summary>
	/// Reads the base block first, then this class's version, matching the order in Write.
	/// </summary>
	public CavalryModelInitData(BinaryReader r) : base(r)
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
	
	public override GOAP.UnitModel CreateModel()								{ return new GOAP.CavalryModel(this); }
	public override UnitModelInitData CloneUnit()								{ return new CavalryModelInitData(this); }
	public override BrigadeModelInitData CloneBrigade()									{ return new CavalryModelInitData(this); }
	public override EUnitType Type																{ get { return EUnitType.Cavalry; } }
    /// <summary>
    /// When kind is Cavalry, the base sprites are used. Otherwise the entity named by the side
    /// value joined with "Cavalry" is loaded and its sprites are returned, so a unit of another
    /// kind still draws with the side's cavalry sprites. The load runs on every access.
    /// </summary>
    public override Entity.Sprites Sprites                                      { get { return this.kind == EUnitKind.Cavalry ? base.Sprites : global::Entity.Load(this.entity.properties.side + EUnitKind.Cavalry.ToString()).sprites; } }
    
	public override void		Write(BinaryWriter w)
	{
		base.Write(w);
		w.Write(VERSION);
	}
	
	void LoadCurrent(BinaryReader r) {}
}
