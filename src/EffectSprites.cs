using UnityEngine;

/// <summary>
/// Quads of effect and trail frames in one dynamic mesh. Callers write four vertices and their
/// atlas UVs at numVerts and then advance it by 4.
/// </summary>
public class EffectSprites : IDotsRenderer
{
    public Vector3[] verts;
    public Vector2[] uv;
    public int numVerts;
    int numFiledVerts;
    Mesh mesh;

    public void Clear()
    {
        this.numVerts = 0;
    }

    public Mesh Mesh
    {
        get
        {
            return mesh;
        }
    }

    public void Reserve(int numVertsToReserv)
    {
        if (numVertsToReserv <= 0)
            return;
        this.numVerts = 0;
        verts = new Vector3[numVertsToReserv];
        uv = new Vector2[numVertsToReserv];
        int[] indexes = new int[numVertsToReserv * 3 / 2];
        for (int i = 0, quads = indexes.Length / 6; i < quads; ++i)
        {
            int index = i * 6;
            int v = i * 4;
            indexes[index] = v;
            indexes[index + 1] = v + 1;
            indexes[index + 2] = v + 2;
            indexes[index + 3] = v;
            indexes[index + 4] = v + 2;
            indexes[index + 5] = v + 3;
        }

        mesh = new Mesh();
        mesh.MarkDynamic();
        mesh.Clear();
        mesh.vertices = verts;
        mesh.uv = uv;
        mesh.triangles = indexes;
        mesh.bounds = TerrainController.instance.WorldBounds;
    }

    public void Update(bool reset)
    {
        // Quads filled last time but not this time collapse onto one point and draw nothing.
        for (int i = this.numVerts; i < numFiledVerts; ++i)
        {
            verts[i] = verts[0];
        }
        numFiledVerts = numVerts;
        mesh.vertices = verts;
        mesh.uv = uv;

        if (reset)
        {
            this.numVerts = 0;
        }
    }
}
