/*
 * Per-cell height and area bitmask read from binary, with a bit test for walkability.
 */
using System.IO;


public struct CellData
{
    public float height;
    public int area;
    public ETerrain terrainType;
	public void Load(BinaryReader r)
	{
		height					= r.ReadSingle();
		area					= r.ReadInt32();
	}
    /// <summary>
    /// Any shared bit counts: 5 &amp; 4 gives true, 5 &amp; 2 gives false.
    /// </summary>
    public bool IsWalkable(int area)
    {
        return (area & this.area) != 0;
    }
}
