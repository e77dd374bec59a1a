/*
 * Generates and renders the trees of a battlefield. BuildForest scatters trees over the active
 * terrain patches using each patch's terrain map and random rolls, and stores them in the
 * serialized list; Start runs it only when that list is empty, and AddTree appends single trees.
 * BuildMesh then keeps the trees inside the expanded game bounds, packs their textures into one
 * atlas and allocates one billboard per tree through RenderManager, plus a ground shadow when a
 * shadow material is set. A render key of -1 means nothing is allocated; CleanupMaterials releases
 * the allocations and resets the keys to -1.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class TreesManager : MonoBehaviourSingleton<TreesManager>
{
    public Material treesMaterial;
    public Material shadowMaterial;
    public ECategory category;
    [SerializeField] [HideInInspector] public ForestSettings settings;

    /// <summary>
    /// Serialized, so a forest built in the editor carries into play and Start skips regeneration.
    /// </summary>
    [HideInInspector] [SerializeField] private List<TreeData> trees = new List<TreeData>();
    [HideInInspector] [SerializeField]     private int treesShadowRenderKey = -1;
    private              int treesRenderKey       = -1;

    public enum ECategory
    {
        Summer,
        Winter
    }

    public void BuildForest()
    {
        // Rebuilds from scratch, so trees added earlier through AddTree are discarded too.
        trees.Clear();
        var curNonDestroyableTreeIndex = 0;
        var terrains = FindObjectsOfType<TerrainPatch>();
        var tmp = new List<TerrainPatch>();
        for (int i = 0; i < terrains.Length; i++)
        {
            if (!terrains[i].isActiveAndEnabled) continue;
            tmp.Add(terrains[i]);
        }
        var allTerrainPatches = tmp.ToArray();
        var numTerrainPatches = allTerrainPatches.Length;
        // Init must run before sorting, since it sets the Index the sort uses.
        foreach (var patch in allTerrainPatches)
        {
            patch.Init();
        }
        // Ascending Index orders patches by row (Y), then column (X). At least one active patch is
        // required, or the [0] lookups below throw.
        Array.Sort(allTerrainPatches, (i, i1) => i.Index == i1.Index ? 0 : i.Index > i1.Index ? 1 : -1);

        var firstY = allTerrainPatches[0].Y;
        while (curNonDestroyableTreeIndex < numTerrainPatches && allTerrainPatches[curNonDestroyableTreeIndex].Y == firstY) ++curNonDestroyableTreeIndex;

        // Turns each list's weights into the cumulative thresholds that the tree-type pick below
        // relies on.
        NormalizeForest(settings.garden);
        NormalizeForest(settings.lightForest);
        NormalizeForest(settings.normalForest);
        NormalizeForest(settings.denseForest);

        for (var ind = 0; ind < numTerrainPatches; ind++)
        {
            if (allTerrainPatches[ind].terrainMap == null) continue;

            var terr = allTerrainPatches[ind];
            var terrMap = terr.terrainMap.GetPixels32();
            var terrTrans = terr.transform.position;
            terrTrans /= Mathf.Abs(terr.transform.lossyScale.x);
            terrTrans -= new Vector3(500, 0, 500);

            var terrScale = terr.transform.localScale;
            var scaleX = Mathf.RoundToInt(terrScale.x);
            var scaleZ = Mathf.RoundToInt(terrScale.z);
            // A negative scale mirrors the patch, so sampling starts from the far edge: with
            // scaleX -1, x=0 reads column 127 and x=127 reads column 0.
            var offsetX = terrScale.x < 0 ? TerrainSettings.HelperPatchSize - 1 : 0;
            var offsetZ = terrScale.z < 0 ? TerrainSettings.HelperPatchSize - 1 : 0;

            // Forest width
            var sizeOffsetX0 = 0;
            var sizeOffsetZ0 = 0;
            var sizeOffsetX = 0;
            var sizeOffsetZ = 0;
            // Patches sharing the first patch's column skip 25 cells at low x, and patches sharing
            // the last patch's column stop 25 cells before high x; for z, first-row patches stop
            // 25 cells short of the top and last-row patches start at 25.
            if (allTerrainPatches[0].X == terr.X) sizeOffsetX0 = 25;
            if (allTerrainPatches[0].Y == terr.Y) sizeOffsetZ0 = 25;
            if (allTerrainPatches[numTerrainPatches - 1].X == terr.X) sizeOffsetX = 25;
            if (allTerrainPatches[numTerrainPatches - 1].Y == terr.Y) sizeOffsetZ = 25;

            for (var z = sizeOffsetZ; z < TerrainSettings.HelperPatchSize - sizeOffsetZ0; ++z)
            {
                for (var x = sizeOffsetX0; x < TerrainSettings.HelperPatchSize - sizeOffsetX; ++x)
                {
                    // Row-major pixel index into the 128-wide map; for example, x=3 and z=2 with
                    // no mirroring gives 2*128+3=259.
                    var i = offsetX + scaleX * x + (offsetZ + scaleZ * z) * TerrainSettings.HelperPatchSize;

                    // Only red values whose top five bits are 4 or 8, that is 32 to 39 or 64 to
                    // 71, can hold trees.
                    var ID = (byte) (terrMap[i].r >> 3);
                    if (ID != 4 && ID != 8)
                    {
                        continue;
                    }

                    // select list of trees
                    List<ForestSettings.TreeDesc> forest = settings.garden;
                    var rnd = UnityEngine.Random.value;
                    // A cell is skipped when the roll falls below the density, so a density of 0.3
                    // leaves roughly 70 percent of cells eligible. An empty specific list falls
                    // back to the garden list, and red values without their own case use the
                    // garden density.
                    switch (terrMap[i].r)
                    {
                        case 64:
                            if (rnd < settings.denseForestDensity)
                                continue;
                            if (settings.denseForest.Count > 0) forest = settings.denseForest;
                            break;
                        case 65:
                        case 66:
                            if (rnd < settings.normalForestDensity)
                                continue;
                            if (settings.normalForest.Count > 0) forest = settings.normalForest;
                            break;
                        case 32:
                            if (rnd < settings.lightForestDensity)
                                continue;
                            if (settings.lightForest.Count > 0) forest = settings.lightForest;
                            break;
                        default:
                            if (rnd < settings.gardenForestDensity)
                                continue;
                            break;
                    }

                    // select tree type in list
                    var isForest = false;
                    var rand = UnityEngine.Random.value;
                    ForestSettings.TreeDesc desc = null;
                    // Picks the first type whose cumulative threshold exceeds the roll: with
                    // thresholds 0.2, 0.7 and 1.0, a roll of 0.5 chooses the second. An empty list
                    // or all-zero thresholds give no tree.
                    for (var j = 0; j < forest.Count; j++)
                    {
                        desc = forest[j];
                        if (rand < desc.probabilityThreshold)
                        {
                            isForest = true;
                            break;
                        }
                    }

                    if (!isForest) continue;

                    // create tree 
                    var tmpX = (x + UnityEngine.Random.Range(-0.5f, 0.5f)) * 7.8125f + terrTrans.x;
                    var tmpZ = (z + UnityEngine.Random.Range(-0.5f, 0.5f)) * 7.8125f + terrTrans.z;
                    // Without an active Terrain the height is 0.
                    var height = Terrain.activeTerrain == null
                                     ? 0f
                                     : Terrain.activeTerrain.SampleHeight(new Vector3(tmpX, 0, tmpZ));
                    var randomScale = UnityEngine.Random.Range(desc.minScale, desc.maxScale);
                    var randomTint = UnityEngine.Random.Range(desc.minTint, desc.maxTint);
                    var pos = new Vector3(tmpX, height - 0.1f, tmpZ);

                    var skipTree = false;
                    // Rejects a tree when any existing tree lies within 4 in z and 70 in x. This
                    // scans the whole list, so the cost grows with the square of the tree count.
                    foreach (var otherTree in trees)
                    {
                        if (Mathf.Abs(otherTree.pos.z - pos.z) < 4 && Mathf.Abs(otherTree.pos.x - pos.x) < 70)
                        {
                            skipTree = true;
                            break;
                        }
                    }

                    if (!skipTree) AddTreeInternal(desc.texture, desc.blendTexture, pos, randomScale, randomTint);
                }
            }
        }
    }

    [UsedImplicitly]
    private void Start()
    {
        // Generates only when there are no serialized trees.
        if (trees.Count == 0) BuildForest();
    }

    /// <summary>
    /// Releases both render allocations and marks them absent with -1, so a second call does
    /// nothing.
    /// </summary>
    private void CleanupMaterials()
    {
        if (treesShadowRenderKey != -1)
        {
            RenderManager<TexturedDots>.instance.DestroyRenderForMaterial(treesShadowRenderKey);
            treesShadowRenderKey = -1;
        }

        if (treesRenderKey != -1)
        {
            RenderManager<TreeBillboard>.instance.DestroyRenderForMaterial(treesRenderKey);
            treesRenderKey = -1;
        }
    }

    [UsedImplicitly]
    public override void Destroy()
    {
        // Renders are released before the base singleton teardown.
        CleanupMaterials();
        base.Destroy();
    }

    public void UpdateMaterial()
    {
        // Does nothing until BuildMesh has allocated the billboard renders.
        if (treesRenderKey != -1) RenderManager<TreeBillboard>.instance.UpdateTintColor(treesRenderKey, RuntimeVars.treeLightColor);
    }

    /// <summary>
    /// Rewrites the probabilities in place so they sum to 1 and stores the running sum as each
    /// threshold: weights 1 and 3 become 0.25 and 0.75, with thresholds 0.25 and 1.0. With a zero
    /// total, every threshold stays 0 and the list never yields a tree. A second call leaves the
    /// values unchanged because the total is already 1.
    /// </summary>
    private static void NormalizeForest(List<ForestSettings.TreeDesc> forest)
    {
        var totalProbability = 0f;
        for (int i = 0; i < forest.Count; ++i)
        {
            var desc = forest[i];
            totalProbability += desc.probability;
            desc.probabilityThreshold = 0f; // making sure there no old junk
        }

        var probLeft = 0f;
        if (totalProbability > 0f)
            for (int i = 0; i < forest.Count; ++i)
            {
                var desc = forest[i];
                desc.probability /= totalProbability;
                probLeft += desc.probability;
                desc.probabilityThreshold = probLeft;
            }
    }

    public void AddTree(Texture2D texture, Texture2D blendTexture, Vector3 pos, float scale, float tint)
    {
        AddTreeInternal(texture, blendTexture, pos, scale, tint);
    }

    private void AddTreeInternal(Texture2D texture, Texture2D blendTexture, Vector3 pos, float scale, float tint)
    {
        // The height is snapped through RaycastUtil before the tree is stored, and the normal is
        // always up.
        RaycastUtil.AdjustHeight(ref pos, 0f);
        trees.Add(new TreeData(texture, blendTexture != null ? blendTexture : texture, pos, Vector3.up, scale, tint));
    }

    public void BuildMesh(LevelSettings levelSettings, float borderFadeoutDist)
    {
        // Clears earlier renders first so a rebuild does not stack allocations; this happens even
        // when there are no trees.
        CleanupMaterials();

        var numTrees = trees.Count;
        if (numTrees == 0) return;

        var ftrees = new List<TreeData>(numTrees / 2);

        var gameBounds = levelSettings.gameBounds;
        // Bounds.Expand grows the size, so each side moves out by borderFadeoutDist + 200.
        gameBounds.Expand(new Vector3(borderFadeoutDist + 200f, 0, borderFadeoutDist + 200f) * 2);
        var keyY = gameBounds.center.y;
        for (var i = 0; i < numTrees; ++i)
        {
            var baseTree = trees[i];
            var pos = baseTree.pos;

            pos.x *= TerrainController.instance.scaleX;
            // Y is set to the bounds' centre so only x and z decide containment.
            pos.y = keyY;
            pos.z *= TerrainController.instance.scaleX;

            if (gameBounds.Contains(pos)) ftrees.Add(baseTree);
        }

        // Sorted by descending z, so renders are allocated from the highest z to the lowest.
        ftrees.Sort((lhs, rhs) => rhs.pos.z.CompareTo(lhs.pos.z));

        var shadowOffsetX = settings.shadowOffsetX;
        var shadowScaleX = settings.shadowScaleX;
        var shadowScaleY = settings.shadowScaleY;
        var treeShadowTranspFactor = settings.treeShadowTranspFactor;

        // Holds each unique texture, main and blend alike; a texture's position here matches its
        // rect in the packed atlas.
        var texturesSet = new List<Texture2D>();
        for (var ind = 0; ind < ftrees.Count; ind++)
        {
            var tree = ftrees[ind];
            if (!texturesSet.Contains(tree.texture)) texturesSet.Add(tree.texture);
            if (!texturesSet.Contains(tree.blendTexture)) texturesSet.Add(tree.blendTexture);
        }

        var atlasTexture = new Texture2D(512, 512, TextureFormat.ARGB32, true);
        // Packs with 8 pixels of padding into an atlas of at most 512 pixels per side; the
        // returned rects follow the order of texturesSet.
        var rects = atlasTexture.PackTextures(texturesSet.ToArray(), 8, 512, true);
        atlasTexture.mipMapBias = -1;

        // rebuild meshes
        var shared = new Material(treesMaterial);
        shared.CopyPropertiesFromMaterial(treesMaterial);
        shared.mainTexture = atlasTexture;

        treesRenderKey = RenderManager<TreeBillboard>.instance.GetKeyForMaterial(shared, 4000, "TreesRenderer_Atlas", "UltimateGenerals/Tree", true);

        for (var ind = 0; ind < ftrees.Count; ind++)
        {
            var tree = ftrees[ind];
            // Size is texture pixels times tree scale times the player's trees-scale preference: a
            // 64x128 texture with scale 0.5 and preference 2 gives 64x128.
            var currentScale = tree.scale * PlayerPreferences.instance.treesScale;
            var references = RenderManager<TreeBillboard>.instance.AllocateRender(treesRenderKey, 1);

            var rect = rects[texturesSet.IndexOf(tree.texture)];
            var blendRect = rects[texturesSet.IndexOf(tree.blendTexture)];

            var pos = tree.pos;
            pos.x *= TerrainController.instance.scaleX;
            pos.y *= TerrainController.instance.scaleY;
            pos.z *= TerrainController.instance.scaleX;

            RaycastUtil.AdjustHeight(ref pos, 0);
            references.AddDot(pos, rect, blendRect, new Vector2(tree.texture.width, tree.texture.height) * currentScale, tree.tint);
        }

        // Runs only after all billboards are allocated.
        RenderManager<TreeBillboard>.instance.ConfigureLightmap(treesRenderKey);

        if (shadowMaterial != null)
        {
            if (treesShadowRenderKey == -1)
                treesShadowRenderKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(shadowMaterial, 4000, 
                                                                                              "Forest_Shadow", "UltimateGenerals/TreeShadow", true);

            for (var ind = 0; ind < ftrees.Count; ind++)
            {
                var tree = ftrees[ind];
                var currentScale = tree.scale * PlayerPreferences.instance.treesScale;
                // Height feeds the first parameter through shadowScaleX, and width feeds the
                // second through shadowScaleY.
                var points = GOAP.UnitView.GroundBillboardParams(tree.texture.height*shadowScaleX*currentScale, tree.texture.width*shadowScaleY*currentScale);
                var references = RenderManager<TexturedDots>.instance.AllocateRender(treesShadowRenderKey, 1);

                var pos = tree.pos;
                // The shadow offset is divided by the shadow scale before world scaling: an offset
                // of 10 with shadowScaleX 2 and scale 1 shifts x by 5.
                pos.x += shadowOffsetX/(shadowScaleX*currentScale);
                pos.x *= TerrainController.instance.scaleX;
                pos.y *= TerrainController.instance.scaleY;
                pos.z *= TerrainController.instance.scaleX;
                RaycastUtil.AdjustHeight(ref pos, 0f);
                references.AddDot(pos, points, treeShadowTranspFactor, false);
            }
        }
    }
}
