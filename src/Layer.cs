/*
 * Resolves each Unity layer name once at class initialization. GetMask fields hold bit masks for
 * raycasts and culling, and NameToLayer fields hold layer indices, so TerrainMesh, LosObstacles
 * and Minimap each appear in both forms.
 */
using UnityEngine;

public static class Layer
{
    public static readonly int Default = LayerMask.GetMask("Default");

    public static readonly int World = LayerMask.GetMask("World");

    public static readonly int Terrain = LayerMask.GetMask("TerrainMesh");
    public static readonly int TerrainLayer = LayerMask.NameToLayer("TerrainMesh");

    public static readonly int LosObstaclesMask = LayerMask.GetMask("LosObstacles");
    public static readonly int LosObstacles = LayerMask.NameToLayer("LosObstacles");

    public static readonly int FowLayer = LayerMask.NameToLayer("FOW");

    public static readonly int MinimapMask = LayerMask.GetMask("Minimap");
    public static readonly int MinimapLayer = LayerMask.NameToLayer("Minimap");
}
