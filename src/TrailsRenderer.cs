/*
 * Draws short-lived textured quads that travel from a start point toward an end point, batched
 * through the trails pool of RenderManager<EffectSprites>. Play computes each trail's timing and
 * edge points and appends it to a growable array. Every Update first makes the render manager draw
 * the quads claimed in the previous call, which also zeroes their sizes. It then drops expired
 * trails and writes one fresh quad per live trail.
 */
using UnityEngine;

public class TrailsRenderer
{
    public static TrailsRenderer instance;

    private int trailsCount;
    private readonly int rendererKey;

    private struct EffectData
    {
        public StaticFrameClip clip;
        public Vector3 forward;
        public Vector3 sp1;
        public Vector3 sp2;
        public float startTime;
        public float endTime;
        public float speed;
        public float maxDist;
    }

    /// <summary>
    /// Only the first trailsCount entries are live; the array doubles in Play when full.
    /// </summary>
    private EffectData[] trails = new EffectData[2000];

    private TrailsRenderer(Material mat)
    {
        RenderManager<EffectSprites>.Init();
        rendererKey = RenderManager<EffectSprites>.instance.GetKeyForMaterial(mat, 4000, "Trails");
        RenderManager<EffectSprites>.instance.ConfigureLightmap(rendererKey);
    }

    public static void Init(Material mat)
    {
        instance = new TrailsRenderer(mat);
        LevelManager.objectsTracker.AddTrackedObject(instance, string.Empty);
    }

    public void Destroy()
    {
        TrailsRenderer.instance = null;
    }

    public void Update()
    {
        RenderManager<EffectSprites>.instance.Update();

        if (trailsCount == 0)
            return;

        float t = RuntimeVars.time;
        // Swap-remove walking backwards: the entry moved into slot i comes from an index that has
        // already been checked, so no expired trail is skipped.
        for(int i = trailsCount-1; i >= 0; --i)
        {
            if (trails[i].endTime <= t)
            {
                --trailsCount;
                if (i != trailsCount)
                    trails[i] = trails[trailsCount];
            }
        }

        RefreshMesh();
    }

    private void RefreshMesh()
    {
        for (int i = 0; i < trailsCount; ++i)
        {
            // Claims one unit, one quad, of the 4000 per renderer; the four vertices go after the
            // render's current numVerts.
            EffectSprites x = RenderManager<EffectSprites>.instance.AllocateRender(rendererKey, 1);
            Vector3[] v = x.verts;
            int ind = x.numVerts;
            var data = trails[i];
            // Distance the head has travelled since Play.
            float start = (RuntimeVars.time - data.startTime) * data.speed;

            // The tail stays at the start until the head is one clip width ahead, then follows at
            // that distance.
            if (start > data.clip.size.x)
            {
                Vector3 zero = (start - data.clip.size.x) * data.forward;
                v[ind] = data.sp1 + zero;
                v[ind + 3] = data.sp2 + zero;
            }
            else
            {
                v[ind] = data.sp1;
                v[ind + 3] = data.sp2;
            }

            // The head stops at the end point while the tail catches up. With maxDist 10, clip
            // width 2 and speed 4, endTime is 3 seconds after start, when the tail offset reaches
            // 10 and the quad has zero length.
            if (start > data.maxDist)
                start = data.maxDist;

            v[ind + 1] = data.sp1 + data.forward * start;
            v[ind + 2] = data.sp2 + data.forward * start;

            AnimationFrame frame = data.clip.frame;
            x.uv[ind] = frame.UV[0];
            x.uv[ind + 1] = frame.UV[1];
            x.uv[ind + 2] = frame.UV[2];
            x.uv[ind + 3] = frame.UV[3];

            x.numVerts += 4;
        }
    }

    public void Play(Vector3 startPos, Vector3 endPos, float speed, StaticFrameClip clip)
    {
        EffectData d = new EffectData
        {
            maxDist = (endPos - startPos).magnitude,
            startTime = RuntimeVars.time
        };

        // The trail lives until the tail has travelled maxDist plus one clip width.
        d.endTime = (d.maxDist + clip.size.x) / speed + d.startTime;

        d.forward = (endPos - startPos).normalized;
        // Side offset of half the clip height; for forward (1,0,0) it is (0,0,0.5·height), so sp1
        // and sp2 form the quad's start edge.
        Vector3 perp = new Vector3(-d.forward.z, d.forward.y, d.forward.x) * (clip.size.y * 0.5f);
        d.sp1 = startPos + perp;
        d.sp2 = startPos - perp;

        d.speed = speed;
        d.clip = clip;

        int num = trails.Length;
        // Doubling keeps appends cheap, for example 2000 to 4000 entries.
        if (trailsCount >= num)
        {
            EffectData[] newTrails = new EffectData[num * 2];
            System.Array.Copy(trails, newTrails, num);
            trails = newTrails;
        }

        trails[trailsCount++] = d;
    }
}
