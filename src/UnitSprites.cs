/*
 * Holds vertex, UV and normal arrays behind a dynamic Unity mesh built from four-vertex quads.
 * Reserve allocates the arrays and writes a fixed index buffer of two triangles per quad. Callers
 * fill the arrays and advance numVerts. Update pushes the arrays to the mesh and hides quads left
 * over from the previous fill.
 */
using UnityEngine;
using GOAP.AI;
using GOAP;

public class UnitSprites: IDotsRenderer
{
    public Vector3[] verts;
    public Vector2[] uvMask;
    public Vector3[] normals;
    public int numVerts;
    /// <summary>
    /// Vertex count pushed by the previous Update call.
    /// </summary>
    int numFiledVerts;
    Mesh mesh;

    public UnitSprites()
    {
        
    }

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

    Mesh CreateMesh(int numVertsToReserv)
    {
        Mesh mesh = new Mesh();
        verts = new Vector3[numVertsToReserv];
        uvMask = new Vector2[numVertsToReserv];
        normals = new Vector3[numVertsToReserv];
        // Six indices per four-vertex quad; reserving 400 vertices gives 600 indices, or 100
        // quads.
        int[] indexes = new int[numVertsToReserv * 3 / 2];

        mesh.MarkDynamic();
        mesh.Clear();

        int numMesh = indexes.Length / 6;
        for (int i = 0; i < numMesh; ++i)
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

        mesh.vertices = verts;
        mesh.uv = uvMask;
        mesh.normals = normals;
        mesh.triangles = indexes;
        // Mesh bounds come from the terrain's world bounds rather than from the vertex data.
        mesh.bounds = TerrainController.instance.WorldBounds;
        return mesh;
    }

    public void Reserve(int numVertsToReserv)
    {
        if (numVertsToReserv <= 0)
            return;
        this.numVerts = 0;
        mesh = CreateMesh(numVertsToReserv);
    }

    public void Update(bool reset)
    {
        // Quads filled last time but not this time are collapsed onto verts[0] so they draw with
        // no area; with 12 vertices before and 4 now, quads 1 and 2 are collapsed.
        if (numFiledVerts > this.numVerts)
        {
            int eSize = numFiledVerts >> 2;
            int sSize = this.numVerts >> 2;

            for (int i = sSize; i < eSize; ++i)
            {
                int index = i << 2;
                verts[index] = verts[0];
                verts[index + 1] = verts[0];
                verts[index + 2] = verts[0];
                verts[index + 3] = verts[0];
            }
        }
        numFiledVerts = numVerts;
        mesh.vertices = verts;
        mesh.uv = uvMask;
        mesh.normals = normals;

        // reset zeroes numVerts after the upload so the next fill starts from the first quad.
        if (reset)
        {
            this.numVerts = 0;
        }
    }
}
