/*
 * Builds a dynamic Unity mesh from public vertex, UV, color and index lists that callers fill.
 * Reserve must run first because it creates the mesh. Update copies the lists into the mesh only
 * when the index count has changed, and Clear empties the lists for refilling.
 */
using System.Collections.Generic;
using UnityEngine;

public class BordersRenderer : IDotsRenderer 
{
    public readonly List<Vector3> verts = new List<Vector3>();
    public readonly List<Vector2> uv = new List<Vector2>();
    public readonly List<Color32> colors = new List<Color32>();
    public readonly List<int> indexes = new List<int>();

    private Mesh currentMesh;
    /// <summary>
    /// Index count at the last upload. Reserve resets it to zero, so the next Update uploads any
    /// non-empty index list.
    /// </summary>
    private int numFiledIndexes = 0;

    public void Clear()
    {
        verts.Clear();
        uv.Clear();
        colors.Clear();
        indexes.Clear();
    }

    public Mesh Mesh
    {
        get { return currentMesh; }
    }

    public void Reserve(int numVertsToReserv)
    {
        // Zero or negative counts only log an error and leave the existing mesh and counter
        // untouched.
        if (numVertsToReserv <= 0)
        {
            Debug.LogError("Nothing to reserve. numVertsToReserv=" + numVertsToReserv);
            return;
        }
        currentMesh = new Mesh();
        currentMesh.MarkDynamic();
        currentMesh.Clear();
        currentMesh.bounds = TerrainModifiersManager.instance.gameBounds;
        numFiledIndexes = 0;
    }

    public void Update(bool reset)
    {
        // Changes are detected by index count alone, so lists refilled to the same count are not
        // sent again.
        if (numFiledIndexes != indexes.Count)
        {
            currentMesh.vertices = verts.ToArray();
            currentMesh.colors32 = colors.ToArray();
            currentMesh.uv = uv.ToArray();
            currentMesh.triangles = indexes.ToArray();
            numFiledIndexes = indexes.Count;
            // After an upload, the bounds change from the game bounds set in Reserve to the
            // terrain bounds.
            currentMesh.bounds = TerrainModifiersManager.instance.terrainBounds;
        }
    }
}
