/*
 * Keeps a fixed-size ring of corpse sprites in one shared mesh: AddDot writes a four-vertex quad
 * into the next slot, and Update pushes the buffers and the light colour to the material. Once the
 * ring wraps, new dots overwrite the oldest slots. Init must run before AddDot, Update or Destroy,
 * since all of them go through the static instance.
 */
using UnityEngine;

public class DeadDotsRenderer
{
	public static DeadDotsRenderer instance;
	/// <summary>
	/// Vertex buffers for every quad; slot n uses vertices 4n to 4n+3.
	/// </summary>
	private readonly UnitSprites dotsRenderer;
	/// <summary>
	/// Next slot to write; it wraps to 0 after maxSprites adds.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Set on the first wrap; after that the vertex count stops growing.
	/// </summary>
	private bool filled;
	private readonly DeadSpritesBank bank;
	private readonly GameObject deadDotsObject;
    private readonly int maxSprites;
    private Material mat;

    private DeadDotsRenderer()
    {
	    maxSprites = SavedConfigManager.currentOptions.deadSoldiersCount;
		bank = ((GameObject)Resources.Load("Prefabs/Data/deadSprites")).GetComponent<DeadSpritesBank>();

        mat = new Material(Shader.Find("UltimateGenerals/UnitLight")) {mainTexture = bank.texture};

        // create dots
        dotsRenderer = new UnitSprites();
        // Four vertices per sprite, with the count taken from the saved dead-soldier option.
        dotsRenderer.Reserve(maxSprites*4);
        deadDotsObject = GOAP.RenderObjectsPool.instance.RegRenderer(dotsRenderer.Mesh, mat, "deadUnits");
        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(mat);
    }
    public static void Init()
    {
        instance = new DeadDotsRenderer();
    }

    public static void Destroy()
    {
        // Requires Init first; with no instance this dereference throws.
        Object.Destroy(instance.deadDotsObject);
        instance = null;
    }

	/// <summary>
	/// soldierBParams must hold at least 12 floats, three per corner (x, y, z factors), each
	/// multiplied by the frame's left, right, up or down offset.
	/// </summary>
	public void AddDot (Dot d, ref float[] soldierBParams, ESide side, EDeathAnimation kind, float altitudeOffset)
	{
        var x = d.pos.x + d.deadOffset.x;
		var z = d.pos.y + d.deadOffset.y;
        var index = currentIndex*4;

        // obtain correct frame
        var frame = bank.side[(byte)side].kind[(byte)kind].rotationIndex[d.rotationIndex];
        var dotsRendererVerts = dotsRenderer.verts;
        for (int i = 0, stop = frame.UV.Length; i < stop; ++i)
        {
            // The frame UVs travel in the normals' x and y, with z fixed at 1.
            dotsRenderer.normals[index + i].x = frame.UV[i].x;
            dotsRenderer.normals[index + i].y = frame.UV[i].y;
	        dotsRenderer.normals[index + i].z = 1;
        }

        var lOffset = frame.lOffset;
        var rOffset = frame.rOffset;
        var dOffset = frame.dOffset;
        var uOffset = frame.uOffset;

        // Example: altitude 10 and offset 2 put every corner's base at y=17 before the per-corner
        // terms are added.
        var resY = d.altitude + altitudeOffset + 5;
        dotsRendererVerts[index + 0].x = x + soldierBParams[0] * lOffset;
        dotsRendererVerts[index + 0].y = resY + soldierBParams[1] * uOffset;
        dotsRendererVerts[index + 0].z = z + soldierBParams[2] * uOffset;
        dotsRendererVerts[index + 1].x = x + soldierBParams[3] * rOffset;
        dotsRendererVerts[index + 1].y = resY + soldierBParams[4] * uOffset;
        dotsRendererVerts[index + 1].z = z + soldierBParams[5] * uOffset;
        dotsRendererVerts[index + 2].x = x + soldierBParams[6] * rOffset;
        dotsRendererVerts[index + 2].y = resY + soldierBParams[7] * dOffset;
        dotsRendererVerts[index + 2].z = z + soldierBParams[8] * dOffset;
        dotsRendererVerts[index + 3].x = x + soldierBParams[9] * lOffset;
        dotsRendererVerts[index + 3].y = resY + soldierBParams[10] * dOffset;
        dotsRendererVerts[index + 3].z = z + soldierBParams[11] * dOffset;

		// With maxSprites 3, the third add wraps currentIndex to 0 and sets filled, so the fourth
		// add overwrites slot 0.
		++currentIndex;
		if (currentIndex == maxSprites)
        {
			filled = true;
			currentIndex = 0;
		}
        else if (!filled)
        {
	        dotsRenderer.numVerts += 4;
		}
	}

	public void Update ()
	{
		// Refreshes the material tint from the current runtime light colour on every call.
		mat.SetColor ("_Diffuse", RuntimeVars.unitLightColor);
		dotsRenderer.Update (false);
	}

}
