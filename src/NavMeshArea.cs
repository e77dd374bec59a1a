/*
 * Looks up each navigation area index by name once and turns it into a single-bit mask, so index 3
 * gives 1 << 3 = 8. The two combined masks differ in one area: units may use Buildings, soldiers
 * Border.
 */
using UnityEngine;

public static class NavMeshArea
{
    public static readonly int WalkableIndex = NavMesh.GetAreaFromName("Walkable");
    public static readonly int WalkableMask = 1 << WalkableIndex;

    public static readonly int NotWalkableIndex = NavMesh.GetAreaFromName("Not Walkable");
    public static readonly int NotWalkableMask = 1 << NotWalkableIndex;

    public static readonly int BuildingsIndex = NavMesh.GetAreaFromName("Buildings");
    public static readonly int BuildingsMask = 1 << BuildingsIndex;

    public static readonly int RiverIndex = NavMesh.GetAreaFromName("River");
    public static readonly int RiverMask = 1 << RiverIndex;

    public static readonly int BorderIndex = NavMesh.GetAreaFromName("Border");
    public static readonly int BorderMask = 1 << BorderIndex;

    public static readonly int UnitAreaMask = WalkableMask | BuildingsMask | RiverMask;
    public static readonly int SoldierAreaMask = WalkableMask | BorderMask | RiverMask;
}
