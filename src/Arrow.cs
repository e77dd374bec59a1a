/*
 * Builds and animates a flat ribbon mesh along a 2D path, drawn twice through pooled renderers:
 * once with a normal material and once, displaced and lower in the render queue, with a shadow
 * material. The constructor loads textures and creates the shared mesh. Init trims and measures
 * the path, then UpdateTransform rebuilds either an arrow body with a tip or a tiled front line.
 * Each frame Update feeds the travelled distance to both materials and runs the delay-then-fade
 * timer that finally hides the objects. Fadeout restarts that timer, Hide and Cleanup deactivate
 * the objects, and Destroy releases them for good.
 */
using System.Collections.Generic;
using UnityEngine;

public class Arrow
{
    public enum EType
    {
        Arrow,
        SelectionLine,
        FrontLine,
        SelectionLineAI
    };

    /// <summary>
    /// Added to every vertex's x and z, shifting the whole mesh without changing the stored points.
    /// </summary>
    private Vector2 pathOffset;
    /// <summary>
    /// Seconds left before fading starts, then seconds left in the fade and the fade's full length;
    /// Update divides the last two to get alpha.
    /// </summary>
    private float delayTime;
    private float fadeOutTime;
    private float fadeOutTimeTotal;
    /// <summary>
    /// Total path length, the last entry of distances, cached by each rebuild for Update's progress
    /// math; Update skips that math when it is zero or less.
    /// </summary>
    private float distance;

    /// <summary>
    /// Trimmed path points and the cumulative distance from points[0] to each of them; after Init
    /// both lists have the same length and distances[0] is 0.
    /// </summary>
    private readonly List<Vector2> points = new List<Vector2>(250);
    private readonly List<float> distances = new List<float>(250);
    /// <summary>
    /// One mesh shared by both render objects, so a rebuild changes the normal and shadow copies
    /// together.
    /// </summary>
    private readonly Mesh mesh;
    /// <summary>
    /// Preallocated buffers reused on every rebuild; triangle slots past the current path are
    /// zeroed so they collapse into degenerate triangles at vertex 0.
    /// </summary>
    private readonly Vector2[] uv;
    private readonly Vector3[] vert;
    private readonly int[] triangles;
    private readonly Material normalMaterial;
    private readonly Material shadowMaterial;
    private readonly Texture2D normalTexture;
    private readonly Texture2D attackTexture;
    private readonly Texture2D runAttackTexture;
    private readonly Texture2D shadowTexture;
    private readonly Texture2D runShadowTexture;
    private readonly Texture2D runTexture;
    private GameObject normalArrowObj;
    private GameObject shadowArrowObj;
    /// <summary>
    /// While false, Update leaves alpha alone and the arrow stays visible.
    /// </summary>
    private bool enableFadeout;
    /// <summary>
    /// Alpha applied on each rebuild and by Fadeout; Init stores its alpha argument here.
    /// </summary>
    private float maxAlpha = 1f;
    private readonly float arrowFadeoutDelay;
    private readonly float arrowFadeoutTime;
    /// <summary>
    /// Last value sent to _PassedDist, kept so that a rebuild reapplies it.
    /// </summary>
    private float lastDist;
    private bool isAttack;
    private string debugName;
    private EType type;

    public Arrow(EType type, ESide side = ESide.Neutral, string prefix = "")
    {
        this.type = type;

        // isArrow holds for every type except EType.Arrow, and picks the group fadeout settings
        // and the selection shadow texture.
        var isArrow = type != EType.Arrow;
        debugName = prefix;

        // Front lines get their own shader; every other type uses the arrow shader, and both
        // materials share whichever is chosen.
        var shader = Shader.Find(type == EType.FrontLine ? "UltimateGenerals/FrontLine" : "UltimateGenerals/Arrow");
        arrowFadeoutDelay = isArrow
            ? MonoBehaviourSingleton<UnitPreference>.instance.groupArrowFadeoutDelay
            : MonoBehaviourSingleton<UnitPreference>.instance.arrowFadeoutDelay;
        arrowFadeoutTime = isArrow
            ? MonoBehaviourSingleton<UnitPreference>.instance.groupArrowFadeoutTime
            : MonoBehaviourSingleton<UnitPreference>.instance.arrowFadeoutTime;

        // South gets move and run textures with an _S suffix; every other side uses the plain
        // names.
        var sideSuffix = side == ESide.South ? "_S" : string.Empty;

        switch (type)
        {
            case EType.Arrow:
                normalTexture = (Texture2D) Resources.Load("Textures/Arrows/MoveArrow" + sideSuffix);
                break;
            case EType.SelectionLine:
            case EType.SelectionLineAI:
                normalTexture = (Texture2D) Resources.Load("Textures/Arrows/SelectionArrow");
                break;
            case EType.FrontLine:
                normalTexture = (Texture2D) Resources.Load("Textures/Arrows/AI_command_defend");
                break;
        }

        runTexture = (Texture2D)Resources.Load("Textures/Arrows/RunArrow" + sideSuffix);
        
        attackTexture = (Texture2D) Resources.Load("Textures/Arrows/AttackArrow");
        runAttackTexture = (Texture2D)Resources.Load("Textures/Arrows/RunAttackArrow");
        shadowTexture = (Texture2D) Resources.Load("Textures/Arrows/" + (isArrow ? "SelectionShadow" : "ShadowArrow"));
        runShadowTexture = (Texture2D)Resources.Load("Textures/Arrows/RunShadowArrow");

        // A negative mip bias makes sampling prefer sharper mip levels for all six textures.
        normalTexture.mipMapBias = -1f;
        runTexture.mipMapBias = -1f;
        attackTexture.mipMapBias = -1f;
        runAttackTexture.mipMapBias = -1f;
        shadowTexture.mipMapBias = -1f;
        runShadowTexture.mipMapBias = -1f;

        normalMaterial = new Material(shader) {mainTexture = normalTexture};

        if (type == EType.FrontLine)
        {
            // Front lines are tinted blue when the player is North and red otherwise.
            normalMaterial.SetColor("_Diffuse", RuntimeVars.playerSide == ESide.North ? Color.blue : Color.red);
        }
        
        shadowMaterial = new Material(shader) {mainTexture = shadowTexture};

        mesh = new Mesh();
        // MarkDynamic tells Unity the mesh will be rewritten often, which every Init and Fadeout
        // does.
        mesh.MarkDynamic();
        uv = new Vector2[6024];
        vert = new Vector3[6024];
        triangles = new int[18072];
        // All-zero indices make every triangle degenerate, so the mesh draws nothing until the
        // first rebuild.
        System.Array.Clear(triangles, 0, 18072);
        mesh.Clear();
        mesh.vertices = vert;
        mesh.uv = uv;
        mesh.triangles = triangles;

        shadowArrowObj = GOAP.RenderObjectsPool.instance.RegRenderer(mesh, shadowMaterial, prefix + "_shadowArrow");
        normalArrowObj = GOAP.RenderObjectsPool.instance.RegRenderer(mesh, normalMaterial, prefix + "_normalArrow");

        // Putting the normal material one queue step above the shadow draws the arrow after its
        // shadow.
        shadowMaterial.renderQueue++;
        normalMaterial.renderQueue += 2;
        // Only the shadow object is moved, so the one mesh appears twice with that displacement
        // between the copies.
        shadowArrowObj.transform.position = Config.ARROW_OFFSET_SHADOW;
    }

    /// <summary>
    /// Loads a new path and redraws. pathIn must hold at least one point, since path[0] is read
    /// unconditionally; alpha caps the material alpha and also shortens the fade.
    /// </summary>
    public void Init(List<Vector2> pathIn, Vector2 offset, bool autoFadeout = true, bool isAttackArrow = false, bool isRun = false, float alpha = 1, float startDist = 0.0f, bool interpolate = false)
    {
        List<Vector2> path = new List<Vector2>();
        // Spline interpolation runs only when requested and the path has more than two points; if
        // it is skipped or yields nothing, pathIn is used directly.
        if (pathIn.Count > 2)
        {
            if (interpolate)
            {
                path = Spline.Interpolate(pathIn, 10);
            }
        }

        if (path.Count == 0)
        {
            path = pathIn;
        }
        
        isAttack = isAttackArrow;
        maxAlpha = alpha;
        if (isAttackArrow)
        {
            // Attack arrows set both textures here rather than through IsRunning, which would
            // choose the same pairs.
            normalMaterial.mainTexture = isRun ? runAttackTexture : attackTexture;
            shadowMaterial.mainTexture = isRun ? runShadowTexture : shadowTexture;
            delayTime = MonoBehaviourSingleton<UnitPreference>.instance.attackArrowFadeoutDelay;
            fadeOutTimeTotal = fadeOutTime = MonoBehaviourSingleton<UnitPreference>.instance.attackArrowFadeoutTime;
        }
        else
        {
            IsRunning = isRun;
            delayTime = arrowFadeoutDelay;
            fadeOutTimeTotal = fadeOutTime = arrowFadeoutTime;
        }

        
        // Scaling only the remaining time makes the fade start at alpha: with alpha 0.5 and a 2 s
        // total, Update's ratio begins at 0.5 and reaches 0 after 1 s.
        fadeOutTime *= alpha;

        pathOffset = offset;
        // Fading stays off while the points are rebuilt and is switched on only at the end.
        enableFadeout = false;

        distances.Clear();
        points.Clear();
        // This local hides the field and holds the cumulative length of the points kept so far.
        float distance = 0.0f;
        distances.Add(distance);
        points.Add(path[0]);
        for (var i = 1; i < path.Count; i++)
        {
            distance += Vector2.Distance(path[i], path[i - 1]);
            // Trims startDist off the front of the path. Example: path (0,0),(10,0),(30,0) with
            // startDist 15; the first segment is shorter, so points[0] jumps to (10,0) with 5
            // left; the next segment absorbs it and points[0] moves to (15,0), giving points
            // (15,0),(30,0) and distances 0,15.
            if (startDist > 0.0f)
            {
                distance -= startDist;
                // The whole segment was consumed, so the start moves to its end and the remainder
                // carries on to the next segment.
                if (distance < 0.0f)
                {
                    startDist = -distance;
                    points[0] = path[i];
                    distance = 0.0f;
                    continue;
                }

                // Once the remainder fits inside the segment, the start slides forward by it and
                // trimming stops.
                points[0] += (path[i] - points[0]).normalized * startDist;
                startDist = 0.0f;
            }

            distances.Add(distance);
            points.Add(path[i]);
        }

        enableFadeout = autoFadeout;
        UpdateTransform();
    }

    /// <summary>
    /// Write-only switch between walk and run textures. Attack arrows swap between the run-attack
    /// and attack textures, others between the run texture and the constructor's normal texture;
    /// the shadow always swaps between the run shadow and the type's shadow.
    /// </summary>
    public bool IsRunning
    {
        set
        {
            if (isAttack)
            {
                normalMaterial.mainTexture = value ? runAttackTexture : attackTexture;
            }
            else
            {
                normalMaterial.mainTexture = value ? runTexture : normalTexture;
            }
            shadowMaterial.mainTexture = value ? runShadowTexture : shadowTexture;
        }
    }
    
    /// <summary>
    /// Restarts the delay and fade at maxAlpha and redraws; with fewer than two points only the
    /// textures change. Unlike Init, fadeOutTime is not scaled by maxAlpha, so Update's ratio
    /// starts at 1.
    /// </summary>
    public void Fadeout(bool isRunning = false)
    {
        IsRunning = isRunning;
        if (points.Count > 1)
        {
            normalMaterial.SetFloat("_Alpha", maxAlpha);
            shadowMaterial.SetFloat("_Alpha", maxAlpha);
            delayTime = isAttack ? MonoBehaviourSingleton<UnitPreference>.instance.attackArrowFadeoutDelay : arrowFadeoutDelay;
            fadeOutTimeTotal = fadeOutTime = !isAttack ? arrowFadeoutTime : MonoBehaviourSingleton<UnitPreference>.instance.attackArrowFadeoutTime;
            enableFadeout = true;

            if (!normalArrowObj.activeSelf)
            {
                normalArrowObj.SetActive(true);
            }
            if (!shadowArrowObj.activeSelf)
            {
                shadowArrowObj.SetActive(true);
            }
            UpdateTransform();
        }
    }
    
    /// <summary>
    /// Only the normal object is checked, because Destroy nulls both objects together.
    /// </summary>
    public void Hide()
    {
        if (normalArrowObj == null)
        {
            return;
        }
        normalArrowObj.SetActive(false);
        shadowArrowObj.SetActive(false);
    }

    /// <summary>
    /// Afterwards Update and Cleanup log and return instead of touching the objects.
    /// </summary>
    public void Destroy()
    {
        UnityEngine.Object.Destroy(normalArrowObj);
        UnityEngine.Object.Destroy(shadowArrowObj);
        normalArrowObj = null;
        shadowArrowObj = null;
    }

    /// <summary>
    /// Front lines get a plain tiled strip; every other type gets an arrow with a tip.
    /// </summary>
    private void UpdateTransform()
    {
        if (type == EType.FrontLine)
        {
            UpdateLineTransform();
        }
        else
        {
            UpdateArrowTransform();
        }
    }

    /// <summary>
    /// Rebuilds the arrow mesh with one vertex pair across the ribbon per point, plus a pair 25
    /// units past the end for the tip, and caches the total length for Update.
    /// </summary>
    private void UpdateArrowTransform()
    {
        // A single point gives no direction, so nothing is rebuilt; this happens after Cleanup or
        // when startDist trimmed the whole path.
        if (points.Count < 2)
        {
            return;
        }

        distance = distances[distances.Count - 1];
        var index = 2;
        var ind = 0;
        Vector2 p0 = points[0];
        Vector2 p1 = points[1];
        Vector2 dif = p1 - p0;
        // Perpendicular to the first segment; offs places the two start vertices 12.5 units to
        // either side, making the ribbon 25 wide.
        Vector2 normal = new Vector2(dif.y, -dif.x);
        Vector2 offs = normal.normalized * 12.5f;

        // Path x,y maps to world x,z; each vertex starts at height 0 and is passed by reference to
        // AdjustHeight.
        vert[0] = new Vector3(p0.x - offs.x + pathOffset.x, 0, p0.y - offs.y + pathOffset.y);
        vert[1] = new Vector3(p0.x + offs.x + pathOffset.x, 0, p0.y + offs.y + pathOffset.y);
        TerrainController.instance.AdjustHeight(ref vert[0]);
        TerrainController.instance.AdjustHeight(ref vert[1]);
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);

        for (int i = 1, count = points.Count - 1; i < count; i++)
        {
            p0 = p1;
            p1 = points[i + 1];
            dif = p1 - p0;
            Vector2 prevN = normal;
            normal = new Vector2(dif.y, -dif.x);
            // At inner joints the offset follows the sum of the two unnormalized segment normals,
            // so the longer segment pulls the joint direction more.
            offs = ((normal + prevN).normalized * 12.5f);
            
            vert[index] = new Vector3(p0.x - offs.x + pathOffset.x, 0, p0.y - offs.y + pathOffset.y);
            vert[index + 1] = new Vector3(p0.x + offs.x + pathOffset.x, 0, p0.y + offs.y + pathOffset.y);
            TerrainController.instance.AdjustHeight(ref vert[index]);
            TerrainController.instance.AdjustHeight(ref vert[index + 1]);
            // The body spans u 0 to 0.5 by fraction of length: with distances 0,10,30 the middle
            // joint gets (10/30)/2 ≈ 0.167.
            var x = (distances[i] / distance) / 2.0f;
            uv[index] = new Vector2(x, 0f);
            uv[index + 1] = new Vector2(x, 1f);

            // Two triangles join the previous vertex pair to this one.
            triangles[ind++] = index - 2;
            triangles[ind++] = index;
            triangles[ind++] = index - 1;
            triangles[ind++] = index - 1;
            triangles[ind++] = index;
            triangles[ind++] = index + 1;
            
            index += 2;
        }
        // p0 + dif is the final point, so this pair closes the body at u 0.5, still using the last
        // joint's offset.
        vert[index] = new Vector3(p0.x - offs.x + pathOffset.x + dif.x, 0, p0.y - offs.y + pathOffset.y + dif.y);
        vert[index + 1] = new Vector3(p0.x + offs.x + pathOffset.x + dif.x, 0, p0.y + offs.y + pathOffset.y + dif.y);
        TerrainController.instance.AdjustHeight(ref vert[index]);
        TerrainController.instance.AdjustHeight(ref vert[index + 1]);

        // The tip reaches 25 units past the last point along the last segment and covers u 0.5 to
        // 1.
        dif = dif.normalized * 25;
        vert[index + 2] = new Vector3(p1.x - offs.x + pathOffset.x + dif.x, 0, p1.y - offs.y + pathOffset.y + dif.y);
        vert[index + 3] = new Vector3(p1.x + offs.x + pathOffset.x + dif.x, 0, p1.y + offs.y + pathOffset.y + dif.y);
        TerrainController.instance.AdjustHeight(ref vert[index + 2]);
        TerrainController.instance.AdjustHeight(ref vert[index + 3]);
        
        // Twelve indices for the last body quad and the tip quad; with three points ind ends at
        // 18, covering vertices 0 to 7.
        triangles[ind++] = index - 2;
        triangles[ind++] = index;
        triangles[ind++] = index - 1;
        triangles[ind++] = index - 1;
        triangles[ind++] = index;
        triangles[ind++] = index + 1;
        triangles[ind++] = index;
        triangles[ind++] = index + 2;
        triangles[ind++] = index + 1;
        triangles[ind++] = index + 1;
        triangles[ind++] = index + 2;
        triangles[ind++] = index + 3;
        
        uv[index] = new Vector2(0.5f, 0);
        uv[index + 1] = new Vector2(0.5f, 1f);
        uv[index + 2] = new Vector2(1, 0);
        uv[index + 3] = new Vector2(1f, 1f);

        // Zeroing the leftover indices hides triangles left over from a longer previous path.
        System.Array.Clear(triangles, ind, triangles.Length - ind);

        // A 50-unit fade length, expressed in the body's halved u scale: a 200-unit path gives
        // 0.125.
        var fadeLength = 50 / distance / 2f;
        normalMaterial.SetFloat("_FadeLength", fadeLength);
        shadowMaterial.SetFloat("_FadeLength", fadeLength);
        normalMaterial.SetFloat("_PassedDist", lastDist);
        shadowMaterial.SetFloat("_PassedDist", lastDist);
        normalMaterial.SetFloat("_Alpha", maxAlpha);
        shadowMaterial.SetFloat("_Alpha", maxAlpha);
        
        if (!normalArrowObj.activeSelf)
        {
            normalArrowObj.SetActive(true);
        }
        if (!shadowArrowObj.activeSelf)
        {
            shadowArrowObj.SetActive(true);
        }

        // The arrays are handed back in full each time, and bounds are recomputed because the path
        // may have moved.
        mesh.Clear();
        mesh.vertices = vert;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Same strip as the arrow but 12.5 wide and with no tip; u is path distance over 20, so it
    /// advances by 1 every 20 units, and v is 1 on the left edge and 0 on the right.
    /// </summary>
    private void UpdateLineTransform()
    {
        distance = distances[distances.Count - 1];
        var index = 2;
        var ind = 0;
        
        Vector2 p0 = points[0];
        Vector2 p1 = points[1];
        Vector2 dif = p1 - p0;
        Vector2 normal = new Vector2(dif.y, -dif.x);
        Vector2 offs = normal.normalized * 6.25f;

        vert[0] = new Vector3(p0.x - offs.x + pathOffset.x, 0, p0.y - offs.y + pathOffset.y);
        vert[1] = new Vector3(p0.x + offs.x + pathOffset.x, 0, p0.y + offs.y + pathOffset.y);
        TerrainController.instance.AdjustHeight(ref vert[0]);
        TerrainController.instance.AdjustHeight(ref vert[1]);
        uv[0] = new Vector2(0, 1);
        // distances[0] is always 0 after Init, so both start vertices get u 0.
        uv[1] = new Vector2(distances[0] / 20f, 0);

        for (int i = 1, count = points.Count - 1; i < count; i++)
        {
            p0 = p1;
            p1 = points[i + 1];
            dif = p1 - p0;
            Vector2 prevN = normal;
            normal = new Vector2(dif.y, -dif.x);
            offs = ((normal + prevN).normalized * 6.25f);
            
            vert[index] = new Vector3(p0.x - offs.x + pathOffset.x, 0, p0.y - offs.y + pathOffset.y);
            vert[index + 1] = new Vector3(p0.x + offs.x + pathOffset.x, 0, p0.y + offs.y + pathOffset.y);
            TerrainController.instance.AdjustHeight(ref vert[index]);
            TerrainController.instance.AdjustHeight(ref vert[index + 1]);
            var x = distances[i] / 20f;
            uv[index] = new Vector2(x, 1f);
            uv[index + 1] = new Vector2(x, 0f);

            triangles[ind++] = index - 2;
            triangles[ind++] = index;
            triangles[ind++] = index - 1;
            triangles[ind++] = index - 1;
            triangles[ind++] = index;
            triangles[ind++] = index + 1;
            
            index += 2;
        }
        
        // The end pair uses the last segment's own perpendicular, so the line ends square.
        offs = normal.normalized * 6.25f;
        vert[index] = new Vector3(p1.x - offs.x + pathOffset.x, 0, p1.y - offs.y + pathOffset.y);
        vert[index + 1] = new Vector3(p1.x + offs.x + pathOffset.x, 0, p1.y + offs.y + pathOffset.y);
        TerrainController.instance.AdjustHeight(ref vert[index]);
        TerrainController.instance.AdjustHeight(ref vert[index + 1]);
        // xLast is the total length over 20.
        var xLast = distances[points.Count - 1] / 20f;
        uv[index] = new Vector2(xLast, 1f);
        uv[index + 1] = new Vector2(xLast, 0f);

        triangles[ind++] = index - 2;
        triangles[ind++] = index;
        triangles[ind++] = index - 1;
        triangles[ind++] = index - 1;
        triangles[ind++] = index;
        triangles[ind++] = index + 1;

        System.Array.Clear(triangles, ind, triangles.Length - ind);

        normalMaterial.SetFloat("_Alpha", maxAlpha);
        shadowMaterial.SetFloat("_Alpha", maxAlpha);
        
        if (!normalArrowObj.activeSelf)
        {
            normalArrowObj.SetActive(true);
        }
        if (!shadowArrowObj.activeSelf)
        {
            shadowArrowObj.SetActive(true);
        }

        mesh.Clear();
        mesh.vertices = vert;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Takes the distance already travelled along the path and sets _PassedDist, then advances the
    /// delay and fade timers; when the fade ends, both objects are hidden and fading stops.
    /// </summary>
    public void Update(float passedDist)
    {
        if (normalArrowObj == null)
        {
            Debug.Log(debugName + " <color=red>Update for destroyed arrow</color> ");
            return;
        }
        if (distance > 0)
        {
            // More than 30 units left gives 1; otherwise the travelled fraction is halved to match
            // the body's u. With distance 200, passedDist 100 gives 1 and passedDist 180 gives
            // 0.45.
            lastDist = distance - passedDist > 30 ? 1 : (passedDist / distance) / 2f;
            normalMaterial.SetFloat("_PassedDist", lastDist);
            shadowMaterial.SetFloat("_PassedDist", lastDist);
        }
        
        if (enableFadeout)
        {
            // The timers use RuntimeVars.deltaRealTime, which Timer measures in real time, so they
            // keep running while game time is paused.
            if (delayTime > 0)
            {
                delayTime -= RuntimeVars.deltaRealTime;
            }
            else
            {
                fadeOutTime -= RuntimeVars.deltaRealTime;
                if (fadeOutTime <= 0)
                {
                    normalMaterial.SetFloat("_Alpha", 0f);
                    shadowMaterial.SetFloat("_Alpha", 0);
                    normalArrowObj.SetActive(false);
                    shadowArrowObj.SetActive(false);
                    enableFadeout = false;
                }
                else
                {
                    // Alpha is the remaining share of the full fade time; 0.5 s left of 2 s gives
                    // 0.25.
                    var alpha = fadeOutTime / fadeOutTimeTotal;
                    normalMaterial.SetFloat("_Alpha", alpha);
                    shadowMaterial.SetFloat("_Alpha", alpha);
                }
            }
        }
    }

    /// <summary>
    /// Hides the arrow and empties its path, so a rebuild draws nothing until the next Init; the
    /// render objects are kept.
    /// </summary>
    public void Cleanup()
    {
        if (normalArrowObj == null)
        {
            Debug.Log(debugName + " <color=red>Cleanup for destroyed arrow</color> ");
            return;
        }
        normalArrowObj.SetActive(false);
        shadowArrowObj.SetActive(false);
        points.Clear();
        distances.Clear();
    }
}
