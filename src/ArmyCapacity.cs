/*
 * Holds army size counts that round-trip through a versioned binary layout and can be summed field
 * by field with the + operator.
 */
using System;
using System.IO;


[Serializable]
public struct ArmyCapacity
{
	const	ushort			VERSION				= 1;
	
	public	int				corps;
	public	int				divisions;
	public	int				brigades;
	public	int				infantryMaxHp;
	
	/// <summary>
	/// Reads the version that Write puts first, then the four ints in the same order as Write; any
	/// version other than 1 throws NotSupportedVersion.
	/// </summary>
	public	ArmyCapacity(BinaryReader r)
	{
		ushort v			= r.ReadUInt16();
		
		switch(v)
		{
			case VERSION:
				corps			= r.ReadInt32();
				divisions		= r.ReadInt32();
				brigades		= r.ReadInt32();
				infantryMaxHp	= r.ReadInt32();
			break;
			
			default: throw new Save.NotSupportedVersion("Not supported " + typeof(ArmyCapacity) + " version " + v);
		}
	}
	
	public	void	Write(BinaryWriter w)
	{
		w.Write(VERSION);
		
		w.Write(corps);
		w.Write(divisions);
		w.Write(brigades);
		w.Write(infantryMaxHp);
	}
	
	/// <summary>
	/// Adds each field on its own, for example 3 brigades plus 2 gives 5. Ints wrap on overflow in
	/// the default unchecked context.
	/// </summary>
	public	static	ArmyCapacity operator + (ArmyCapacity l, ArmyCapacity r)
	{
		ArmyCapacity 	res;
		
		res.corps		= l.corps						+ r.corps;
		res.divisions	= l.divisions					+ r.divisions;
		res.brigades	= l.brigades					+ r.brigades;
		res.infantryMaxHp= l.infantryMaxHp				+ r.infantryMaxHp;
		
		return res;
	}
}
