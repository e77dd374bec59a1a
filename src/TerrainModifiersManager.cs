/*
 * Turns the scene's terrain patches into one grid of terrain-type bytes, and uses it to answer
 * per-unit questions about terrain modifiers, altitude, LOS cells, play bounds and retreat
 * targets. Awake must run first: it sorts the patches, fills terrainData and the terrain-bounds
 * fields, and loads LOS. SetLevel runs next. It reads the level's retreat areas and game bounds,
 * builds the border, retreat-area and building-shadow batches through RenderManager, and writes
 * the game-bounds and ...Ext fields that InBounds and ClipWithBounds rely on. The render keys
 * record which batches are allocated, so they can be released before a rebuild or on Destroy.
 */
using System;
using System.Collections.Generic;
using GOAP;
using JetBrains.Annotations;
using UnityEngine;

public class TerrainModifiersManager : MonoBehaviourSingleton<TerrainModifiersManager>
{
    /// <summary>
    /// Fixed world height given to every vertex of AddQuadToMesh and to clipped border vertices
    /// that lie outside the visible bounds, so those parts form one flat sheet.
    /// </summary>
    private const float BorderSnapY = 600;
    /// <summary>
    /// Margin added around the game area. SetLevel and UpdateBuildingMesh grow bounds by
    /// borderFadeoutDist plus this on each side, and clipBounds reaches this far past the snapped
    /// visible rectangle.
    /// </summary>
    public const float BorderIndent = 200;

    public GameObject slopeSpeedModifiers;
    public Bounds terrainBounds;
    public Bounds gameBounds;

	public AnimationCurve mapSignsFading;

	#region LOS and FOW
	//////////////////////////////////
	// LOS/FOW settings

	[Header("LOS/FOW settings")]
	[SerializeField]
	public Material losTint;
	[SerializeField]
	public Material losOccludersTint;
	[SerializeField]
	public Material debugLOSTint;
	[SerializeField]
	public Material debugUnitLOSTint;
	[SerializeField]
	public int borderExtents = 10;
	[SerializeField]
	public Material buildingShadowMaterial;
	/// <summary>
	/// Multiplies each building's own shadowLength when UpdateBuildingMesh sizes its shadow quad.
	/// </summary>
	[SerializeField] public float buildingShadowLengthFactor = 1f;
	[SerializeField]
	public Material borderLineMaterial;

	/// <summary>
	/// Filled through AddBuilding and RemoveBuilding, and read only when UpdateBuildingMesh runs
	/// from SetLevel, so buildings added later get no shadow until the next SetLevel.
	/// </summary>
	private readonly List<BuildingPlaceholder> buildings = new List<BuildingPlaceholder>();

	#region Border/Map fading

	[SerializeField]
	public float terrainFOWLerpFactor = 1f; // how fast terrain moves to destination FOW colour proportional deltaTime

	[Header("Retreat area textures")]
	[SerializeField]
	public Texture2D southTexture;
	[SerializeField]
	public Texture2D northTexture;
	[Header("Border shadow textures")]
	[SerializeField]
	public Color32 borderColor = new Color32(0, 0, 0, 255);
	/// <summary>
	/// Width of the fade band around the game area used by the border mesh. It also widens each
	/// side of the expanded and visible bounds in SetLevel.
	/// </summary>
	[SerializeField]
	public float borderFadeoutDist = 500;

	[SerializeField]
	public AnimationCurve borderFadeoutCurve;

	/// <summary>
	/// Fade width and curve used by the retreat-area mesh in place of the border pair.
	/// </summary>
	[SerializeField]
	public float fadeoutDist = 500;
	[SerializeField]
	public AnimationCurve fadeoutCurve;

	[Header("Deploy area textures")]
	[SerializeField]
	public Texture2D deploySouthTexture;
	[SerializeField]
	public Texture2D deployNorthTexture;

	#endregion Border/Map fading
	#endregion LOS and FOW



	/// <summary>
	/// Written in Awake from TerrainController's world bounds. Width and MinX come from world x,
	/// and Height and MinY from world z.
	/// </summary>
	[NonSerialized]
    public float terrainBoundsWidth;
    [NonSerialized]
    public float terrainBoundsHeight;
    [NonSerialized]
    public float terrainBoundsMinX;
    [NonSerialized]
    public float terrainBoundsMinY;

    /// <summary>
    /// Written at the end of SetLevel from the level's game bounds. Their x and z values are the
    /// level's own, because only y was expanded.
    /// </summary>
    [NonSerialized]
    public float gameBoundsWidth;
    [NonSerialized]
    public float gameBoundsHeight;
    [NonSerialized]
    public float gameBoundsMinX;
    [NonSerialized]
    public float gameBoundsMinY;

    /// <summary>
    /// The game bounds shrunk by borderExtents on every side. They stay zero until SetLevel runs.
    /// </summary>
    [NonSerialized]
    public float terrainBoundsWidthExt;
    [NonSerialized]
    public float terrainBoundsHeightExt;
    [NonSerialized]
    public float terrainBoundsMinXExt;
    [NonSerialized]
    public float terrainBoundsMinYExt;

    public Color normalBorder = Color.white;
    public Color selectedBorder = Color.green;
    public float fillTextureDensity = 1;
    public float minimapFillTextureDensity = 1;
    public float fillTextureAlpha = 1;
    public float selectedFillTextureAlpha = 1;

    [NonSerialized]
    public LOS los;
    /// <summary>
    /// Sorted by Index in Awake. patchIndexes maps a patch Index (0 to 4095) to its slot in this
    /// array, or to -1 when no patch has that Index.
    /// </summary>
    [NonSerialized]
    public TerrainPatch[] patches;
    [NonSerialized]
	public int[] patchIndexes;

	[NonSerialized]
	public Texture2D lightMap;

	// Border variables
	private int buildingsShadowRenderKey = -1;
    private TexturedLine borderLine;
	private int terrainQuadRendererKey;
    /// <summary>
    /// One flag per LOS cell, allocated on the first RenderLOS call and cleared on every call.
    /// </summary>
    private bool[] losTable;
	private int quadRendererKey;
	private int unitQuadRendererKey;
	/// <summary>
	/// Placeholder arrays that are replaced by GroundBillboardParams before any quad is drawn.
	/// </summary>
	private float[] terrainQuadParams = new float[3*4];
	private float[] quadParams = new float[3*4];
	private int borderRenderKey = -1;
	private int retreatAreaRenderKey = -1;
	/// <summary>
	/// One byte per terrain-map cell, stored row-major with terrainMapWidth cells per row. Each
	/// byte is the top five bits of a patch texture's red channel, so it holds 0 to 31.
	/// </summary>
	private byte[] terrainData;
    /// <summary>
    /// Per-side retreat rectangles filled by SetLevel. They are null until then, so the retreat
    /// queries need SetLevel to have run.
    /// </summary>
    private Bounds[] northRetreatAreas;
    private Bounds[] southRetreatAreas;
    /// <summary>
    /// Accumulated weight for each terrain-type byte. It has 12 entries, and
    /// UpdateModifiersInterpolated rejects samples with a byte of 12 or more before indexing it.
    /// </summary>
    private float[] terrainWeights = new float[12];
    /// <summary>
    /// Height-map and terrain-map sizes are set to the same values in Awake, and both index
    /// terrainData.
    /// </summary>
    private int heightMapWidth;
    private int terrainMapWidth;
    private int heightMapHeight;
    private int terrainMapHeight;
    private SpriteRenderer[] mapSignSprites;


	
	
	/// <summary>
	/// Appends one flat rectangle covering the x/z extent of renderBounds at BorderSnapY. It is
	/// built as the triangles (v1,v2,v3) and (v1,v3,v4), with one colour and zero UVs. Indexes are
	/// offset by startIndex because the batch may already hold vertices from earlier calls.
	/// </summary>
	private void AddQuadToMesh(int materialKey, Bounds renderBounds, Color32 color)
	{
		BordersRenderer borders = RenderManager<BordersRenderer>.instance.AllocateRender(materialKey, 4);
		Vector3 min = renderBounds.min;
		Vector3 max = renderBounds.max;
		Vector3 v1 = new Vector3(min.x, BorderSnapY, min.z);
		Vector3 v2 = new Vector3(max.x, BorderSnapY, min.z);
		Vector3 v3 = new Vector3(max.x, BorderSnapY, max.z);
		Vector3 v4 = new Vector3(min.x, BorderSnapY, max.z);
		int startIndex = borders.verts.Count;
		borders.verts.Add(v1);
		borders.verts.Add(v2);
		borders.verts.Add(v3);
		borders.verts.Add(v4);
		for (int i = 0; i < 4; i++)
		{
			borders.colors.Add(color);
			borders.uv.Add(Vector2.zero);
		}
		borders.indexes.Add(startIndex);
		borders.indexes.Add(startIndex + 1);
		borders.indexes.Add(startIndex + 2);
		borders.indexes.Add(startIndex);
		borders.indexes.Add(startIndex + 2);
		borders.indexes.Add(startIndex + 3);
	}

	/// <summary>
	/// Copies into a border batch the part of a patch mesh that lies in borderBounds but outside
	/// toExcludeBounds, with alpha fading by distance from the excluded box. It makes three passes:
	/// flag the vertices, count the distinct vertices used by fully kept triangles so the batch can
	/// be sized, then emit each vertex once and write the triangle indexes.
	/// </summary>
	private void AddClippedMesh(
		int materialKey, 
		Mesh srcMesh, 
		Transform srcTransform, 
		Bounds borderBounds, 
		Bounds toExcludeBounds, 
		Bounds visibleBounds,
		Color32 color,
		bool checkRetreatArea)
	{
		// clip terrain
		var srcVerts = srcMesh.vertices;
		var srcIndexes = srcMesh.triangles;
		var trvsMatrix = srcTransform.localToWorldMatrix;

		var terrainVertFlags = new int[srcVerts.Length];   // -2 discarded    -1 to be processed    0...n processed and pushed to dstMesh
		for (int vi = 0; vi < srcVerts.Length; vi++)
		{
			var srcVert = srcVerts[vi];
			var dstVert = trvsMatrix.MultiplyPoint(srcVert);

			// Keeping only vertices inside borderBounds and outside toExcludeBounds cuts the game
			// area out, leaving the ring of map around it.
			bool check = borderBounds.Contains(dstVert) && !toExcludeBounds.Contains(dstVert);
			if (checkRetreatArea)
			{
				// For the retreat-area mesh, a vertex must also lie inside one of the local
				// player's retreat rectangles.
				check &= IsRetreatArea(RuntimeVars.playerSide, dstVert);
			}
			terrainVertFlags[vi] = check ? -1 : -2;
		}

		// The counting pass marks a copy, so the -1 flags remain for the emitting pass. Setting a
		// flag to 0 on first use means a vertex shared by several triangles is counted once.
		var dstVertFlags = (int[])terrainVertFlags.Clone(); // initially identical
		int dstIndicesCount = 0;
		for (int tri = 0; tri < srcIndexes.Length; tri += 3)
		{
			var idx1 = srcIndexes[tri];
			var idx2 = srcIndexes[tri + 1];
			var idx3 = srcIndexes[tri + 2];
			// A triangle is kept only when all three vertices survived. Triangles that cross the
			// clip edges are dropped whole, not split.
			if (dstVertFlags[idx1] != -2 && dstVertFlags[idx2] != -2 && dstVertFlags[idx3] != -2)
			{
				// triangle is inside
				for (int j = tri; j < tri + 3; j++)
				{
					var idx = srcIndexes[j];
					if (dstVertFlags[idx] < 0)
					{
						dstVertFlags[idx] = 0;
						dstIndicesCount++;
					}
				}
			}
		}
		// The batch is sized by the distinct-vertex count from the counting pass.
		var borders = RenderManager<BordersRenderer>.instance.AllocateRender(materialKey, dstIndicesCount);
		// The border mesh uses the border fade pair and the retreat mesh uses fadeoutCurve and
		// fadeoutDist.
		var fadeoutCurve = !checkRetreatArea ? borderFadeoutCurve : this.fadeoutCurve;
		var fadeoutDist = !checkRetreatArea ? this.borderFadeoutDist : this.fadeoutDist;
		for (int tri = 0; tri < srcIndexes.Length; tri += 3)
		{
			var srcIdx1 = srcIndexes[tri];
			var srcIdx2 = srcIndexes[tri + 1];
			var srcIdx3 = srcIndexes[tri + 2];
			if (terrainVertFlags[srcIdx1] != -2 && terrainVertFlags[srcIdx2] != -2 && terrainVertFlags[srcIdx3] != -2)
			{
				for (int j = tri; j < tri + 3; j++)
				{
					var idx = srcIndexes[j];
					// On first use a vertex's flag becomes its position in borders.verts, so later
					// triangles index the same vertex instead of adding it again.
					if (terrainVertFlags[idx] < 0)
					{
						Vector3 dv = trvsMatrix.MultiplyPoint(srcVerts[idx]);
						terrainVertFlags[idx] = borders.verts.Count;
						// Vertices beyond the visible bounds are flattened to BorderSnapY, level
						// with the quads that AddQuadToMesh lays over patches outside the visible
						// area.
						if (!visibleBounds.Contains(dv))
							dv.y = BorderSnapY;
						borders.verts.Add(dv);
						// d is the gap between the vertex and the excluded box. Beside the box
						// along z (x within its x range) only the z gap counts. Beside it along x
						// only the x gap counts. Near a corner the larger of the two gaps is used.
						var dx = System.Math.Min(Mathf.Abs(toExcludeBounds.min.x - dv.x), Mathf.Abs(dv.x - toExcludeBounds.max.x));
						var dz = System.Math.Min(Mathf.Abs(toExcludeBounds.min.z - dv.z), Mathf.Abs(dv.z - toExcludeBounds.max.z));
						float d;
						if (dv.x > toExcludeBounds.min.x && dv.x < toExcludeBounds.max.x)
						{
							d = dz;
						}
						else if (dv.z > toExcludeBounds.min.z && dv.z < toExcludeBounds.max.z)
						{
							d = dx;
						}
						else
						{
							d = Mathf.Max(dx, dz);
						}
						// With fadeoutDist 500 and d 250, alpha is 255 times the curve's value at
						// 0.5. From d 500 on, alpha is 255.
						color.a = (byte)(d < fadeoutDist ? 255f * fadeoutCurve.Evaluate(d / fadeoutDist) : 255f);
						borders.colors.Add(color);
						// UVs repeat every 1500 world units, so the texture tiles regardless of
						// which patch a vertex came from.
						var uv = new Vector2(dv.x / 1500f, dv.z / 1500f);
						borders.uv.Add(uv);
					}
				}
				// Source indexes are replaced by the emitted positions stored in terrainVertFlags.
				borders.indexes.Add(terrainVertFlags[srcIdx1]);
				borders.indexes.Add(terrainVertFlags[srcIdx2]);
				borders.indexes.Add(terrainVertFlags[srcIdx3]);
			}
		}
	}

	/// <summary>
	/// Rebuilds everything that depends on the level: border and retreat materials and batches,
	/// clipped meshes per patch, the cached game-bounds fields and LOS bounds. It then rebuilds
	/// trees, building shadows and the border line, and starts units last. It needs Awake to have
	/// filled patches and the terrain-bounds fields.
	/// </summary>
	public void SetLevel(LevelSettings level)
	{
		// The retreat-area texture follows the local player's side, because only that side's
		// retreat area is drawn.
		var retreatTex = RuntimeVars.playerSide == ESide.South ? southTexture : northTexture;
		// Material for clipping map along visible and deploy bounds
		var clipMatVisible = new Material(Shader.Find("UltimateGenerals/Map Border"));
	    clipMatVisible.SetTexture("_MainTex", Texture2D.whiteTexture);
	    // Both materials use the same shader, and this one is moved one queue slot later, so
	    // border geometry draws after the retreat-area geometry.
	    clipMatVisible.renderQueue += 1;

        // Material for map on the player's retreat area
        var clipMatDeploy = new Material(Shader.Find("UltimateGenerals/Map Border"));
        clipMatDeploy.SetTexture("_MainTex", retreatTex);
        clipMatDeploy.renderQueue = clipMatDeploy.renderQueue;

        // Batches from an earlier SetLevel are released first, so repeated calls replace geometry
        // instead of adding to it.
        if (borderRenderKey != -1)
        {
            RenderManager<BordersRenderer>.instance.DestroyRenderForMaterial(borderRenderKey);
            borderRenderKey = -1;
        }
        if (retreatAreaRenderKey != -1)
        {
            RenderManager<BordersRenderer>.instance.DestroyRenderForMaterial(retreatAreaRenderKey);
            retreatAreaRenderKey = -1;
        }
        borderRenderKey = RenderManager<BordersRenderer>.instance.GetKeyForMaterial(clipMatVisible, 65000, "Border");
        retreatAreaRenderKey = RenderManager<BordersRenderer>.instance.GetKeyForMaterial(clipMatDeploy, 65000, "RetreatArea");

        var northRetreatBounds = new List<Bounds>();
        var southRetreatBounds = new List<Bounds>();
        {
            // Retreat areas are components on the level object. Each one adds its rectangles to
            // its side's list, and sides other than South and North are ignored.
            var retreatAreas = level.GetComponents<GOAP.RetreatArea>();
            foreach (var retreatArea in retreatAreas)
            {
                switch (retreatArea.side)
                {
                    case ESide.South:
                        retreatArea.AddBounds(southRetreatBounds);
                        break;
                    case ESide.North:
                        retreatArea.AddBounds(northRetreatBounds);
                        break;
                }
            }
            southRetreatAreas = southRetreatBounds.ToArray();
            northRetreatAreas = northRetreatBounds.ToArray();
        }
        gameBounds = level.gameBounds;
	    // Bounds.Expand grows the total size, so each side moves out by borderFadeoutDist +
	    // BorderIndent. With 500 and 200, that is 700 per side.
	    var expandedBounds = gameBounds;
	    var clipBounds = gameBounds;
            expandedBounds.Expand(new Vector3(2f*(borderFadeoutDist+BorderIndent), 1000, 2f*(borderFadeoutDist+BorderIndent)));
	    gameBounds.Expand(new Vector3(0f, 1000, 0f)); // выравнивается потом, в зависимости от положения границ

	    // Built from gameBounds after its y growth, so it only grows further in x and z.
	    var visibleBounds = gameBounds;
            visibleBounds.Expand(new Vector3(2f*(borderFadeoutDist+BorderIndent), 0, 2f*(borderFadeoutDist+BorderIndent)));

	    var minX = visibleBounds.min.x;
	    var minZ = visibleBounds.min.z;
	    var maxX = visibleBounds.max.x;
	    var maxZ = visibleBounds.max.z;

        // выход за края поля подстраивает размер границ карты, а не выравнивание в этих SnapMinMax
	    if (maxZ > terrainBounds.max.z - 50)
	    {
		    maxZ = terrainBounds.max.z - 50;
		    visibleBounds.max = new Vector3(visibleBounds.max.x, visibleBounds.max.y, maxZ); // workaround incorrect getter/setter
	    }
	    if (maxX > terrainBounds.max.x - 50)
	    {
		    maxX = terrainBounds.max.x - 50;
		    visibleBounds.max = new Vector3(maxX, visibleBounds.max.y, visibleBounds.max.z); // workaround incorrect getter/setter
	    }
	    // From here the local minX, maxX, minZ and maxZ carry the snapped limits into clipBounds.
	    // visibleBounds itself keeps the unsnapped values used by the vertex flattening and the
	    // patch tests below.
	    MathHelper.SnapMinMax(ref minX, ref maxX, terrainBoundsMinX, terrainBoundsMinX + terrainBoundsWidth, 1500f);
	    MathHelper.SnapMinMax(ref minZ, ref maxZ, terrainBoundsMinY, terrainBoundsMinY + terrainBoundsHeight, 1500f);

	    // The clip rectangle is the snapped visible rectangle plus BorderIndent on each side, with
	    // a tall y range so height never excludes a vertex.
	    clipBounds.SetMinMax(new Vector3(minX - BorderIndent, -1000, minZ - BorderIndent), new Vector3(maxX + BorderIndent, 1000, maxZ + BorderIndent));

		for (int i = 0; i < patches.Length; i++)
		{
			var patch = patches[i];
			var meshRenderer = patch.GetComponent<MeshRenderer>();
			var rendererBounds = meshRenderer.bounds;
            // The patch bounds get a tall y extent so the intersection tests below depend on x and
            // z only.
            rendererBounds.Expand(new Vector3(0, 1000, 0));

			var meshFilter = patch.GetComponent<MeshFilter>();
			var mesh = meshFilter.sharedMesh;

            // Patches that touch one of the player's retreat rectangles add their clipped part to
            // the retreat-area batch, in addition to any border geometry.
            if (IsRetreatArea(RuntimeVars.playerSide, rendererBounds))
            {
                AddClippedMesh(retreatAreaRenderKey, mesh, patch.transform, clipBounds, gameBounds, visibleBounds, new Color32(255, 255, 255, 255), true);
            }

			if (clipBounds.Intersects(rendererBounds))
			{
				// map outside of visible area
				AddClippedMesh(borderRenderKey, mesh, patch.transform, clipBounds, gameBounds, visibleBounds, borderColor, false);

				// hide patches outside the expanded game area
				meshRenderer.enabled = expandedBounds.Intersects(rendererBounds);
			}
			else
			{
				meshRenderer.enabled = false;
			}
			
			// кусок карты за границей visible bounds
			if (!visibleBounds.Intersects(rendererBounds))
			{
				AddQuadToMesh(borderRenderKey, rendererBounds, borderColor);
			}
		}

        // These values come from gameBounds after its y expansion, which leaves x and z unchanged.
        gameBoundsWidth = gameBounds.size.x;
        gameBoundsHeight = gameBounds.size.z;
        gameBoundsMinX = gameBounds.min.x;
        gameBoundsMinY = gameBounds.min.z;

        terrainBoundsWidthExt = gameBoundsWidth - 2 * borderExtents;
		terrainBoundsHeightExt = gameBoundsHeight - 2 * borderExtents;
		terrainBoundsMinXExt = gameBoundsMinX + borderExtents;
		terrainBoundsMinYExt = gameBoundsMinY + borderExtents;

		// LOS covers the whole terrain unless the losOptimization preference is set, in which case
		// it covers only the visible bounds.
		if (los != null)
			los.SetBounds(!MonoBehaviourSingleton<PlayerPreferences>.instance.losOptimization ? TerrainController.instance.WorldBounds : visibleBounds);

		// The terrain controller, trees, building shadows and border line are rebuilt after the
		// bounds and batches above are ready. Units start last.
		TerrainController.instance.SetLevel(level);

	    MonoBehaviourSingleton<TreesManager>.instance.BuildMesh(level, borderFadeoutDist);

		UpdateBuildingMesh(level, borderFadeoutDist);

		InitBorderLine();
		
        MonoBehaviourSingleton<UnitManager>.instance.StartLevel();
	}

    [UsedImplicitly]
    protected override void Awake()
    {
        base.Awake();
        // Patch Index values are assumed to fit a 64 by 64 grid.
        const int GRID_COLS = 64;

        var patchCount = 0;
        patches = FindObjectsOfType<TerrainPatch>();
        int patchesCount = patches.Length;
        // 4096 slots. Each patch Index must be below 4096 to be stored.
        patchIndexes = new int[GRID_COLS*GRID_COLS];
        for (int i = 0; i < GRID_COLS*GRID_COLS; i++)
        {
            patchIndexes[i] = -1;
        }
        // Sorting by Index puts patches[0] in the lowest-Index slot, and the row scan below starts
        // from it.
        Array.Sort(patches, (i, i1) => i.Index == i1.Index ? 0 : (i.Index > i1.Index ? 1 : -1));
        for (int i = 0; i < patchesCount; i++)
        {
            patchIndexes[patches[i].Index] = i;
        }
        // patches[0] is read here, so this code needs at least one patch.
        int minX = patches[0].X;
        int minY = patches[0].Y;
        
		// Counts how many patches, in sorted order, share patches[0]'s Y. That count is the number
		// of patches per row, and width is that count times 128 cells.
		for (; patchCount < patchesCount && patches[patchCount].Y == minY; patchCount++)
		{ }
        // The number of rows, rounded up. For 12 patches with 4 per row it gives 3.
        int xPatches = ((patchesCount + patchCount - 1) / patchCount);

        // Each patch contributes a 128 by 128 block of terrain bytes.
        terrainData = new byte[patchesCount * 128*128];
        int width = patchCount*128;
        for (int i = 0; i < patchesCount; i++)
        {
            // A patch without a terrain map leaves its block as zeros.
            if (patches[i].terrainMap == null) continue;

            var pixels = patches[i].terrainMap.GetPixels32(0);

            int x = patches[i].X - minX;
            int y = patches[i].Y - minY;

            // The block starts at column x*128. Rows are stored in reverse: with 3 rows, row y 0
            // goes to block row 2, starting at 2*width*128.
            var idx = x * 128 + (xPatches-y-1) * width*128;

            Vector3 scl = patches[i].transform.localScale;
            var xDelta = Mathf.RoundToInt(scl.x);
            var zDelta = Mathf.RoundToInt(scl.z);
            // A negative scale flips reading. With x scale -1, x2 0 reads pixel 127 and x2 127
            // reads pixel 0, so a mirrored patch's texture is mirrored too.
            int xStart = scl.x < 0 ? 127 : 0;
            int yStart = scl.z < 0 ? 127 : 0;

            for (int y2 = 0; y2 < 128; y2++)
            {
                for (int x2 = 0; x2 < 128; x2++)
                {
                    var pixelX = xStart + xDelta * x2;
                    var pixelY = (yStart + zDelta*y2) * 128;
                    var pixelIdx = pixelX + (pixelY);
                    var terrIdx = idx + (x2) + y2*width;
                    // Shifting right by 3 keeps the top five bits, so a red value of 255 becomes
                    // 31.
                    terrainData[terrIdx] = (byte)(pixels[pixelIdx].r >> 3);
                }
            }
        }

        {
			terrainMapWidth = heightMapWidth = width;
            // Integer division: with 10 patches and 4 per row the height is 2*128, even though the
            // row count above was rounded up to 3.
            terrainMapHeight = heightMapHeight = (patchesCount / patchCount) * 128;
        }

        // The terrain-bounds fields must be ready before InitLos and before any query.
        terrainBounds = TerrainController.instance.WorldBounds;

        terrainBoundsWidth = terrainBounds.size.x;
        terrainBoundsHeight = terrainBounds.size.z;
        terrainBoundsMinX = terrainBounds.min.x;
        terrainBoundsMinY = terrainBounds.min.z;

        // Loaded once here for SlopeSpeedModifier.
        slopeProperties = slopeSpeedModifiers.GetComponent<SlopeSpeedModifiers>().properties;
        // InitLos may leave los null, and every later LOS use checks for that.
        InitLos();

		// The terrain controller receives the finished type grid.
		TerrainController.instance.AdjustHeightMap(terrainData);

		if (MonoBehaviourSingleton<PlayerPreferences>.instance.debugTerrainModifiers) DebugAttributeMap();

        if (MonoBehaviourSingleton<PlayerPreferences>.instance.debugCells) TerrainController.instance.DebugCells();

        if (patchesCount > 0)
        {
            var parent = patches[0].transform.parent;
            // Map signs are the SpriteRenderers under a child named mapsigns of the patches'
            // parent.
            var mapSigns = parent.FindChild("mapsigns");
            mapSignSprites = mapSigns.GetComponentsInChildren<SpriteRenderer>();
        }
    }

    [UsedImplicitly]
    private void Start()
    {
        // Subscribed here and removed in Destroy, so map-sign alpha follows every camera change.
        CameraController.instance.OnCameraChanged += UpdatePosition;
    }

    public override void Destroy()
    {
		if (buildingsShadowRenderKey != -1)
		{
			RenderManager<TexturedDots>.instance.DestroyRenderForMaterial(buildingsShadowRenderKey);
			buildingsShadowRenderKey = -1;
		}
		CameraController.instance.OnCameraChanged -= UpdatePosition;
        base.Destroy();
    }

    private void UpdatePosition()
    {
        if (mapSignSprites != null)
        {
            // zoom is 0 at minZoomIn and 1 at maxZoomOut. With 100 and 1100 and a camera at 600,
            // it is 0.5.
            float zoom = (RuntimeVars.cameraPos.y - CameraController.instance.minZoomIn) /
                         (CameraController.instance.maxZoomOut - CameraController.instance.minZoomIn);
            Color unitLightColor = RuntimeVars.unitLightColor;
            unitLightColor.a = mapSignsFading.Evaluate(zoom);
            for (int i = 0; i < mapSignSprites.Length; i++)
            {
                mapSignSprites[i].color = unitLightColor;
            }
        }
    }

    private void DebugAttributeMap()
    {
		// 11.71875 is one terrain-map cell in world units, since 128 cells times 11.71875 gives
		// 1500, the same period as the border UVs.
		terrainQuadParams = GOAP.UnitView.GroundBillboardParams(11.71875f, 11.71875f);
		var terrainMat = new Material(debugLOSTint);
		terrainMat.color = Color.red;
		terrainQuadRendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(terrainMat, 16000, "DEBUG_TERRAIN_MODIFIERS");

		float minx = terrainBoundsMinX;
		float minz = terrainBoundsMinY;
		for (int y = 0; y < terrainMapHeight; ++y)
		{
			for (int x = 0; x < terrainMapWidth; ++x)
			{
				// Marks each Rubble or DeadForest cell with a red quad at its lower-left corner,
				// lifted 20 units above the ground.
				int index = x + y * terrainMapWidth;
				if (terrainData[index] == (byte)ETerrain.Rubble || terrainData[index] == (byte)ETerrain.DeadForest)
				{
					float xpos = x * 11.71875f + minx;
					float zpos = y * 11.71875f + minz;
					var quads = RenderManager<TexturedDots>.instance.AllocateRender(terrainQuadRendererKey, 1);

					var pos = new Vector3(xpos, 0f, zpos);
					TerrainController.instance.AdjustHeight(ref pos, 20.0f);
					quads.AddDot(ref pos, terrainQuadParams, 1.0f);
				}
			}
		}
    }

    private void InitBorderLine()
    {
        // Without a border line material no border line is drawn.
        if (borderLineMaterial == null) return;

        // The line is created and registered once, then redrawn around the game field on every
        // SetLevel.
        if (borderLine == null)
        {
            borderLine = new TexturedLine();
            RenderObjectsPool.instance.RegRenderer(borderLine.mesh, borderLineMaterial, "borderLine");
        }
        borderLine.DrawBounds(TerrainController.instance.GameFieldBounds);
    }

    public void AddBuilding(BuildingPlaceholder building)
    {
        buildings.Add(building);
    }

    public void RemoveBuilding(BuildingPlaceholder building)
    {
        buildings.Remove(building);
    }

    private void UpdateBuildingMesh(LevelSettings levelSettings, float borderDist)
    {
		// The previous shadow batch is released and a new key is taken, so shadows are rebuilt
		// from scratch.
		if (buildingsShadowRenderKey != -1)
		{
			RenderManager<TexturedDots>.instance.DestroyRenderForMaterial(buildingsShadowRenderKey);
		}
		buildingsShadowRenderKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(buildingShadowMaterial, 4000, "Building_Shadow", "UltimateGenerals/TreeShadow");

		Bounds clipBounds = levelSettings.gameBounds;
		clipBounds.Expand(new Vector3(2f * (borderDist + BorderIndent), 0, 2f * (borderDist + BorderIndent)));

		for (int i = 0; i < buildings.Count; i++)
		{
			BuildingPlaceholder building = buildings[i];
			
			var shadowLength = building.shadowLength * buildingShadowLengthFactor;

			Vector3 vertex1 = building.shadowVertex1;
			Vector3 vertex2 = building.shadowVertex2;

			// Each shadow vertex snaps to the ground but never drops below its original height.
			var minY = vertex1.y;
			var maxY = vertex2.y;

			RaycastUtil.AdjustHeight(ref vertex1, 0f);
			vertex1.y = Mathf.Max(minY, vertex1.y);

			RaycastUtil.AdjustHeight(ref vertex2, 0f);
			vertex2.y = Mathf.Max(maxY, vertex2.y);

			Vector3 pos = building.transform.position;
			// Setting y to the centre makes Contains test only x and z.
			pos.y = clipBounds.center.y;
			// Buildings outside the widened game area are deactivated and get no shadow. Those
			// inside are reactivated, so a later SetLevel can bring them back.
			if (!clipBounds.Contains(pos))
			{
				building.gameObject.SetActive(false);
				continue;
			}
			else
			{
				building.gameObject.SetActive(true);
			}


			// The shadow quad is shadowLength long in x and as wide in z as the gap between the
			// two vertices.
			float[] towerQuadParams = GOAP.UnitView.GroundBillboardParams(shadowLength, Mathf.Abs(vertex2.z - vertex1.z));
			var quad = RenderManager<TexturedDots>.instance.AllocateRender(buildingsShadowRenderKey, 1);

			// The quad starts at the x of whichever vertex has the smaller z, plus the building's
			// offset. It is then shifted by half its length, so it extends shadowLength in +x from
			// there.
			var dotMinX = vertex2.z < vertex1.z ? vertex2.x : vertex1.x;
			Vector3 dotPos = new Vector3(dotMinX + building.buildingShadowOffset.x, Mathf.Min(vertex1.y, vertex2.y), (vertex1.z + vertex2.z) * 0.5f + building.buildingShadowOffset.y);
			dotPos.x += shadowLength * 0.5f;
			RaycastUtil.AdjustHeight(ref dotPos, 0f);
			quad.AddDot(dotPos, vertex1, vertex2, towerQuadParams, building.shadowTranspFactor);
		}
	}

    #region LOS
    private void InitLos()
    {
        // The LOS component is found in the scene. lightMap is copied before loading, so it stays
        // set even if loading fails.
        los = (LOS)FindObjectOfType(typeof(LOS));

		lightMap = los.lightMap;

		// When LOS data fails to load, fog and LOS are switched off in the preferences and los
		// becomes null.
		if (!los.Load())
        {
            MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow = false;
            MonoBehaviourSingleton<PlayerPreferences>.instance.enableLos = false;
			los = null;
        }
    }

	/// <summary>
	/// Gets the LOS index at position in local coordinates.
	/// </summary>
	/// <returns>The LOS index at position.</returns>
	/// <param name="pos">Position.</param>
	public int LosIndexAtPos(Vector3 pos)
	{
		return LosIndexAtPos(pos.ConvertPos());
	}

	private int LosIndexAtPos(Vector2 pos)
	{
		// Row-major cell index. With level minimum 0, sizeScale 50 and levelWidth 100, the point
		// (120, 260) falls in column 2 and row 5, giving index 502.
		return (int)((pos.x - los.levelBoundsMinX) / los.sizeScale) + 
			(int)((pos.y - los.levelBoundsMinY) / los.sizeScale) * los.levelWidth;
	}

	/// <summary>
	/// Debug view: marks every LOS cell visible from the unit's grid cells and within
	/// spottingRange, and marks the unit's own grid cells with a separate material.
	/// </summary>
	public void RenderLOS(GOAP.UnitModel.LOSGrid[] losGrids, int losGridsCount, Vector3 unitPos, float spottingRange)
	{
		// The table, quad size and both render keys are set up on the first call only.
		if (losTable == null)
		{
			float size = los.sizeScale;
			losTable = new bool[los.levelWidth * los.levelHeight];
			quadParams = GOAP.UnitView.GroundBillboardParams(size, size);

			quadRendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(debugLOSTint, 16000, "DEBUG_LOS", string.Empty, false);
			unitQuadRendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(debugUnitLOSTint, 64, "DEBUG_UNIT_LOS", string.Empty, false);
		}
		for (int i = 0; i < losTable.Length; i++)
		{
			losTable[i] = false;
		}
		for (int i = 0; i < losGridsCount; i++)
		{
			GOAP.UnitModel.LOSGrid losGrid = losGrids[i];
			LOS.Data data = los.data[(int)losGrid.index];
			// The visible set is the union of the visible cells of every grid the unit occupies.
			foreach (var visIndex in data.visibleIndexes)
			{
				losTable[visIndex] = true;
			}
		}
		{
			int i = 0;
			var pos = new Vector3(0, 20, 0);
			foreach (var visible in losTable)
			{
				if (visible)
				{
					// Cells are drawn at their centres, from index modulo levelWidth for the
					// column and index divided by levelWidth for the row.
					pos.x = ((i % los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinX;
					pos.z = ((i / los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinY;

					var dx = pos.x - unitPos.x;
					var dz = pos.z - unitPos.z;
					// Squared distances are compared, so only cells within spottingRange of the
					// unit are drawn.
					if (dx * dx + dz * dz < spottingRange * spottingRange)
					{
						TerrainController.instance.AdjustHeight(ref pos, 0);
						pos.y += 20;

						var quad = RenderManager<TexturedDots>.instance.AllocateRender(quadRendererKey, 1);
						quad.AddDot(ref pos, quadParams, 1);
					}
				}
				i++;
			}
			{
				// One marker per grid cell the unit occupies, with the batch sized for up to 64.
				var quad = RenderManager<TexturedDots>.instance.AllocateRender(unitQuadRendererKey, 64);
				for (int i1 = 0; i1 < losGridsCount; i1++)
				{
					GOAP.UnitModel.LOSGrid losGrid = losGrids[i1];

					pos.x = ((losGrid.index % los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinX;
					pos.z = ((losGrid.index / los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinY;

					TerrainController.instance.AdjustHeight(ref pos, 0);
					pos.y += 20;
					quad.AddDot(ref pos, quadParams, 1);
				}
			}
		}
	}


    /// <summary>
    /// Walks the unit's alive dots and samples the terrain grid under each with bilinear weights.
    /// It averages speed, cover, stealth and meleeDamagePenalty into unit.currentTerrainModifier,
    /// and picks the dominant terrain type. It also sets per-dot LOS cell, highlight, mask and
    /// altitude, and returns the normalised average altitude. losGrids is filled with the distinct
    /// LOS cells, and losGridsCount reports how many.
    /// </summary>
    public float UpdateModifiersInterpolated(GOAP.UnitModel unit, GOAP.UnitModel.LOSGrid[] losGrids, out int losGridsCount)
    {
        float terrainSpeedModifier = 0;
		float coverModifier = 0;
        float stealthModifier = 0;
        float heightOffsetSqr = 0;
        float altitude = 0;

		// Terrain-map cells per world unit on each axis.
		float mapPatchCountX = terrainMapWidth / terrainBoundsWidth;
		float mapPatchCountY = terrainMapHeight / terrainBoundsHeight;
		// When LOS is missing this is 0, but it is then unused because the LOS block requires los.
		float cellSizeInv = los != null ? 1 / los.sizeScale : 0f;
        float minx = terrainBoundsMinX;
        float miny = terrainBoundsMinY;

		losGridsCount = 0;
		// The weights are shared scratch space and are reset on every call.
		for (int i = 0; i < terrainWeights.Length; i++)
		{
			terrainWeights[i] = 0;
		}
		int count = terrainData.Length;
		int validcount = 0;

		for (int i = 0; i < unit.aliveDots; ++i)
        {
            var dot = unit.dots[i];
            dot.isMasked = false;

			float x = dot.pos.x;
			float y = dot.pos.y;
			float tx = (x - minx) * mapPatchCountX;
			float ty = (y - miny) * mapPatchCountY;

			bool isOutside = false;
			// Off the terrain map, the dot gets no LOS cell and its sample point is clamped.
			// Clamping to size minus 2 keeps x2 and y2, one cell further, inside the map.
			if (tx < 0 || ty < 0 || tx >= terrainMapWidth - 1 || ty >= terrainMapHeight - 1)
			{
				isOutside = true;
				dot.losInd = int.MaxValue;
				if (tx < 0)
				{
					tx = 0;
				}
				else if (tx > heightMapWidth - 2)
				{
					tx = heightMapWidth - 2;
				}
				if (ty < 0)
				{
					ty = 0;
				}
				else if (ty > heightMapHeight - 2)
				{
					ty = heightMapHeight - 2;
				}
			}
			else if (x < gameBoundsMinX || x > gameBoundsMinX + gameBoundsWidth || 
				y < gameBoundsMinY || y > gameBoundsMinY + gameBoundsHeight)
			{
				isOutside = true;
				dot.losInd = int.MaxValue;
			}

			var x1 = (int)tx;
			var y1 = (int)ty;

			var x2 = x1 + 1;
			var y2 = y1 + 1;

			// Dots in the same LOS cell share one losGrids entry found by linear search, and new
			// cells are appended. losGrids must be long enough for every distinct cell the dots
			// touch.
			if (!isOutside && los != null)
			{
				// Check LOS
				var visX = (x - los.levelBoundsMinX) * cellSizeInv;
				var visY = (y - los.levelBoundsMinY) * cellSizeInv;

				var visXInt = (int)visX; // >= 0 && < levelWidth
				var visYInt = (int)visY;
				var visIdx = visXInt + visYInt * los.levelWidth;
				int idx = -1;
				for (int j = 0; j < losGridsCount; j++)
				{
					if (losGrids[j].index == visIdx)
					{
						idx = j;
						break;
					}
				}
				if (idx == -1)
				{
					idx = losGridsCount;
					losGrids[losGridsCount++].index = visIdx;
				}
				dot.losInd = idx;
			}
				   
		    // Bilinear fractions. dx2 and dy2 are the pull toward the x2 and y2 corners.
		    var dx2 = tx - x1;
			var dy2 = ty - y1;
			var dx1 = 1 - dx2;
			var dy1 = 1 - dy2;

		    int y1MW, y2MW;
		    int y1HMW, y2HMW;
		    int idx00, idx10, idx01, idx11;
		    int idx200, idx210, idx201, idx211;
		    y1MW = y1 * terrainMapWidth;
		    y2MW = y2 * terrainMapWidth;

		    y1HMW = y1 * heightMapWidth;
		    y2HMW = y2 * heightMapWidth;

		    idx00 = x1 + y1MW; 
		    idx200 = x1 + y1HMW; 
		    idx10 = x2 + y1MW; 
		    idx210 = x2 + y1HMW; 
		    idx01 = x1 + y2MW; 
		    idx201 = x1 + y2HMW; 
		    idx11 = x2 + y2MW;
			idx211 = x2 + y2HMW;
		    // Corner indexes outside terrainData make the dot skip its sample, with losInd set to
		    // -1.
		    if (idx00 < 0 || idx00 >= count || 
		        idx10 < 0 || idx10 >= count ||
		        idx01 < 0 || idx01 >= count ||
		        idx11 < 0 || idx11 >= count)
		    {
			    dot.losInd = -1;
                continue;
		    }

		    var val00 = terrainData[idx00];
		    var val10 = terrainData[idx10];
		    var val01 = terrainData[idx01];
		    var val11 = terrainData[idx11];
            // Highlighting is off when any of the four corners is Rubble or DeadForest.
            dot.showHightlight = val00 != (byte)ETerrain.Rubble && val10 != (byte)ETerrain.Rubble &&
                                 val01 != (byte)ETerrain.Rubble && val11 != (byte)ETerrain.Rubble
                                 &&
                                 val00 != (byte)ETerrain.DeadForest && val10 != (byte)ETerrain.DeadForest &&
                                 val01 != (byte)ETerrain.DeadForest && val11 != (byte)ETerrain.DeadForest;
			// Terrain bytes of 12 or more have no weight slot, and the dot is skipped.
			if (val00 >= terrainWeights.Length || val10 >= terrainWeights.Length || 
                val01 >= terrainWeights.Length || val11 >= terrainWeights.Length)
			{
				dot.losInd = -1;
                continue;
			}

			var terrainModifiers = unit.terrainModifiers;
			var mod00 = terrainModifiers[val00];
			var mod10 = terrainModifiers[val10];
			var mod01 = terrainModifiers[val01];
			var mod11 = terrainModifiers[val11];

			// Each corner adds only its horizontal fraction to its terrain type's weight, and
			// these sums pick the dominant type below.
			terrainWeights[val00] += dx1;
			terrainWeights[val10] += dx2;
			terrainWeights[val01] += dx1;
			terrainWeights[val11] += dx2;
			validcount++;

			// With dx2 0.25 and dy2 0.5, the corner weights are 0.375, 0.125, 0.375 and 0.125, and
			// they always sum to 1.
			terrainSpeedModifier += (mod00.speed * dx1 + mod10.speed * dx2) * dy1 +
                                    (mod01.speed * dx1 + mod11.speed * dx2) * dy2;
			coverModifier += (mod00.cover * dx1 + mod10.cover * dx2) * dy1 +
									(mod01.cover * dx1 + mod11.cover * dx2) * dy2;
			stealthModifier += (mod00.stealth * dx1 + mod10.stealth * dx2) * dy1 +
                               (mod01.stealth * dx1 + mod11.stealth * dx2) * dy2;
			heightOffsetSqr += (mod00.meleeDamagePenalty * dx1 + mod10.meleeDamagePenalty * dx2) * dy1 +
                               (mod01.meleeDamagePenalty * dx1 + mod11.meleeDamagePenalty * dx2) * dy2;

            // Height
            if (idx200 >= count || idx210 >= count || 
                idx201 >= count || idx211 >= count)
            {
	            dot.losInd = -1;
                continue;
            }

            // Altitude is sampled at the dot's position plus its dead offset, on
            // TerrainController's cell grid rather than the terrain map.
            float xx = unit.dots[i].pos.x + unit.dots[i].currentDeadOffset.x;
            float yy = unit.dots[i].pos.y + unit.dots[i].currentDeadOffset.y;
            float lx = (xx - minx) / TerrainController.CELL_SIZE;
            float ly = (yy - miny) / TerrainController.CELL_SIZE;

            int cellx = (int)(lx);
            int celly = (int)(ly);
            var cellsX = TerrainController.instance.xSize;
            var cellsY = TerrainController.instance.ySize;
            // Outside the cell grid the dot keeps its previous altitude, which is still added to
            // the total below.
            if (cellx >= 0 && cellx < cellsX - 1 && celly >= 0 && celly < cellsY - 1)
            {
	            var dx3 = lx - cellx;
	            var dy3 = ly - celly;
	            var dx4 = 1 - dx3;
	            var dy4 = 1 - dy3;

				var cell00 = TerrainController.instance.cells[cellx + 0, celly + 0];
				var cell10 = TerrainController.instance.cells[cellx + 1, celly + 0];
				var cell01 = TerrainController.instance.cells[cellx + 0, celly + 1];
				var cell11 = TerrainController.instance.cells[cellx + 1, celly + 1];

				var h00 = cell00.height;
				var h10 = cell10.height;
				var h01 = cell01.height;
				var h11 = cell11.height;
				// A dot is masked when any of its four height cells is Water or Wheatfield.
				if (cell00.terrainType == ETerrain.Water ||
					cell00.terrainType == ETerrain.Wheatfield ||
					cell10.terrainType == ETerrain.Water ||
					cell10.terrainType == ETerrain.Wheatfield ||
					cell01.terrainType == ETerrain.Water ||
					cell01.terrainType == ETerrain.Wheatfield ||
					cell11.terrainType == ETerrain.Water ||
					cell11.terrainType == ETerrain.Wheatfield)
				{
					dot.isMasked = true;
				}
				// Bilinear height from the four cells, then scaled by the controller's vertical
				// scale.
				dot.altitude = (h00 * dx4 + h10 * dx3) * dy4 + (h01 * dx4 + h11 * dx3) * dy3;
				dot.altitude *= TerrainController.instance.scaleY;
			}

            altitude += dot.altitude;
        }

        // Weights are divided by validcount, and the largest becomes the unit's terrain type. Ties
        // go to the lower index, and with no valid dot the previous terrainID stays.
        if (validcount > 0)
        {
			int maxIndex = 0;
			for (int i = 0; i < terrainWeights.Length; i++)
			{
				terrainWeights[i] /= validcount;
				if (terrainWeights[i] > terrainWeights[maxIndex])
				{
					maxIndex = i;
				}
			}
			unit.terrainID = (ETerrain)(byte)maxIndex;
	        // A unit standing mostly in DenseForest posts a bird event at its position.
	        if (BirdController.instance != null && unit.terrainID == ETerrain.DenseForest)
	        {
		        BirdController.instance.PostEvent(unit.position);
	        }
        }

        // The sums are divided by aliveDots, not validcount, so dots skipped above count as zero
        // in the averages. No alive dots gives zeros instead of a division by zero.
        var sizeInv = unit.aliveDots <= 0 ? 0f : 1f / unit.aliveDots;

		unit.currentTerrainModifier.speed = terrainSpeedModifier * sizeInv;
		unit.currentTerrainModifier.cover = coverModifier * sizeInv;
		unit.currentTerrainModifier.stealth = stealthModifier * sizeInv;
		unit.currentTerrainModifier.meleeDamagePenalty = heightOffsetSqr * sizeInv;
        altitude *= sizeInv;
        altitude = TerrainController.instance.NormilizeHeight(altitude);
        return altitude;
    }

    public ETerrain GetTerrain(Vector2 pos)
    {
        return GetTerrain(pos.x, pos.y);
    }

    public ETerrain GetTerrain(Vector3 pos)
    {
        return GetTerrain(pos.x, pos.z);
    }

    public ETerrain GetTerrain(float x, float y)
    {
        // Picks the nearest cell by rounding and clamps to the map. If the map cell size is
        // 11.71875, a point 20 units past the minimum rounds to 1.7, which is cell 2.
        int tx = Mathf.RoundToInt((x - terrainBoundsMinX) / terrainBoundsWidth * terrainMapWidth);
        int ty = Mathf.RoundToInt((y - terrainBoundsMinY) / terrainBoundsHeight * terrainMapHeight);
        tx = Mathf.Max(0, Mathf.Min(terrainMapWidth - 1, tx));
        ty = Mathf.Max(0, Mathf.Min(terrainMapHeight - 1, ty));
        return (ETerrain)terrainData[tx + ty * terrainMapWidth];
    }
    #endregion

    #region ModifierCalc
    private SlopeSpeedModifiersProperties slopeProperties;
    
    public float SlopeSpeedModifier(float slopeTangent)
    {
        // The slope tangent becomes degrees and falls into a band. 0.2 gives about 11.3 degrees,
        // which selects degreesUp6_15, while 1 gives 45 degrees and selects degreesUp36. A
        // boundary value goes to the upper band, so exactly -36 returns degreesDown35_16.
        var angle = Mathf.Atan(slopeTangent) * Mathf.Rad2Deg;
        if(angle < -36)
        {
            return slopeProperties.degreesDown36;
        }
        else if(angle < -16)
        {
            return slopeProperties.degreesDown35_16;
        }
        else if(angle < -6)
        {
            return slopeProperties.degreesDown15_6;
        }
        else if(angle < -1)
        {
            return slopeProperties.degreesDown5_1;
        }
        else if(angle < 5)
        {
            return slopeProperties.degreesUp0_5;
        }
        else if(angle < 15)
        {
            return slopeProperties.degreesUp6_15;
        }
        else if(angle < 35)
        {
            return slopeProperties.degreesUp16_35;
        }
        else
        {
            return slopeProperties.degreesUp36;
        }
    }
    #endregion

    #region Terrain bounds
    public bool InBounds(Vector3 pos, float extents)
	{
		// Strict comparisons against the Ext rectangle shrunk by extents. A point exactly on the
		// edge counts as outside.
		return pos.x > terrainBoundsMinXExt + extents && pos.x < terrainBoundsMinXExt + terrainBoundsWidthExt - extents &&
			pos.z > terrainBoundsMinYExt + extents && pos.z < terrainBoundsMinYExt + terrainBoundsHeightExt - extents;
	}

	public bool InBounds(float x, float z, float extents)
	{
		return x > terrainBoundsMinXExt + extents && x < terrainBoundsMinXExt + terrainBoundsWidthExt - extents &&
			z > terrainBoundsMinYExt + extents && z < terrainBoundsMinYExt + terrainBoundsHeightExt - extents;
	}

	public void ClipWithBounds(ref Vector3 pos)
	{
		ClipWithBounds(ref pos, 0, 0);
	}

	public void ClipWithBounds(ref Vector3 pos, float xExtent, float zExtent)
	{
		// Clamps each axis into the Ext rectangle shrunk by the extents. With MinXExt 10, width
		// 3980 and xExtent 5, x is kept within 15 to 3985.
		if (pos.x < terrainBoundsMinXExt + xExtent)
		{
			pos.x = terrainBoundsMinXExt + xExtent;
		}
		else if (pos.x > terrainBoundsMinXExt + terrainBoundsWidthExt - xExtent)
		{
			pos.x = terrainBoundsMinXExt + terrainBoundsWidthExt - xExtent;
		}
		if (pos.z < terrainBoundsMinYExt + zExtent)
		{
			pos.z = terrainBoundsMinYExt + zExtent;
		}
		else if (pos.z > terrainBoundsMinYExt + terrainBoundsHeightExt - zExtent)
		{
			pos.z = terrainBoundsMinYExt + terrainBoundsHeightExt - zExtent;
		}
    }

    public Vector3 RetreatAreaTarget(GOAP.UnitModel model)
    {
        var pos = model.position;
        // Each side moves toward its own retreat rectangles, which SetLevel filled.
        var areas = model.side == ESide.South ? southRetreatAreas : northRetreatAreas;
        var bestDistance = float.MaxValue;
        int bestIndex = -1;
        for (int i = 0; i < areas.Length; i++)
        {
            // The query point gets the area's centre height, so the distance is measured in x and
            // z only.
            pos.y = areas[i].center.y;
            var distance = areas[i].SqrDistance(pos);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestIndex = i;
            }
        }
        // At least one retreat area must exist for the unit's side. Otherwise bestIndex stays -1
        // here.
        var closestPoint = areas[bestIndex].ClosestPoint(pos);
        // The nearest point in the nearest area is adjusted by the terrain controller for this
        // unit before it is returned.
        TerrainController.instance.CorrectRetreatPoint(ref closestPoint, model);
        return closestPoint;
    }

    public bool IsRetreatArea(ESide side, Bounds targetBounds)
    {
        // True when the bounds touch any of that side's retreat rectangles.
        var areas = side == ESide.South ? southRetreatAreas : northRetreatAreas;
        for (int i = 0; i < areas.Length; i++)
        {
            if (areas[i].Intersects(targetBounds))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsRetreatArea(ESide side, Vector3 pos)
    {
        var areas = side == ESide.South ? southRetreatAreas : northRetreatAreas;
        for (int i = 0; i < areas.Length; i++)
        {
            // Using the area's centre height makes Contains a pure x/z test.
            pos.y = areas[i].center.y;
            if (areas[i].Contains(pos))
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    public void ConfigureLightmapFor(Material mat)
	{
        
		mat.SetTexture("_LightMapTex", lightMap);
        // Packs the negated terrain minimum and the reciprocal terrain size, the terms needed to
        // map a world x/z into the 0 to 1 range across the terrain for the light map.
        mat.SetVector("_Terrain2Off2SizeInv", new Vector4(-terrainBoundsMinX, -terrainBoundsMinY, 1 / terrainBoundsWidth, 1 / terrainBoundsHeight));
	}

    /// <summary>
    /// x, z - coords of center.
    /// Width, height - coords of edges from center. So distance from the point to each edge is width / 2 and height / 2 respectively
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public bool IsWater(Vector3 pos, float width, float height)
    {
        // Finds the cell under the centre from its offset to the terrain minimum. It checks only
        // the four corner cells of the rectangle, not the cells between them.
        var terrainMinX = terrainBoundsMinX;
        var terrainMinZ = terrainBoundsMinY;
        // As terrainMin position is lower left corner of terrain
        // Distance from x position to terrainMinX is x - terrainMinX
        // This distance divided by CELL_SIZE gives number of cells far from terrainMinX
        var pos1X = pos.x - terrainMinX;
        var pos1Z = pos.z - terrainMinZ;
        var leftXCells = pos1X / TerrainController.CELL_SIZE;
        var upZCells = pos1Z / TerrainController.CELL_SIZE;
        // Number of cells on the left/up(in terms of height)
        var leftX = (int)leftXCells;
        var upZ = (int)upZCells;

        // Half extents in whole cells, truncated. A width of four cells gives 2, and anything
        // under two cells gives 0, so all corners fall on the centre cell.
        var numberOfCellsFromXToCorners = (int)(width / (2f * TerrainController.CELL_SIZE));
        var numberOfCellsFromZToCorners = (int)(height / (2f * TerrainController.CELL_SIZE));
        // Counting cells which forming corners of rectangle

        // First of all check if whole rectangle is in the terrain and not out of borders
        if (leftX - numberOfCellsFromXToCorners >= 0 && leftX + numberOfCellsFromXToCorners < TerrainController.instance.xSize - 1 &&
            upZ - numberOfCellsFromZToCorners >= 0 && upZ + numberOfCellsFromZToCorners < TerrainController.instance.ySize - 1)
        {
            // left lower corner
            var leftDownCornerCell = TerrainController.instance.cells[leftX - numberOfCellsFromXToCorners, upZ - numberOfCellsFromZToCorners];
            // right lower corner
            var rightDownCornerCell = TerrainController.instance.cells[leftX + numberOfCellsFromXToCorners, upZ - numberOfCellsFromZToCorners];
            // left upper corner
            var leftTopCornerCell = TerrainController.instance.cells[leftX - numberOfCellsFromXToCorners, upZ + numberOfCellsFromZToCorners];
            // right upper corner
            var rightUpperCornerCell = TerrainController.instance.cells[leftX + numberOfCellsFromXToCorners, upZ + numberOfCellsFromZToCorners];
            // True when any corner cell is Water or WaterNoPass.
            if ((leftDownCornerCell.terrainType == ETerrain.Water || rightDownCornerCell.terrainType == ETerrain.Water ||
                 leftTopCornerCell.terrainType == ETerrain.Water || rightUpperCornerCell.terrainType == ETerrain.Water) || 
                 (leftDownCornerCell.terrainType == ETerrain.WaterNoPass || rightDownCornerCell.terrainType == ETerrain.WaterNoPass ||
                  leftTopCornerCell.terrainType == ETerrain.WaterNoPass || rightUpperCornerCell.terrainType == ETerrain.WaterNoPass))
            {
                return true;
            }
        }

        return false;
    }
}
