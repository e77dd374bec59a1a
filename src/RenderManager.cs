/*
 * Manages batched renderers per material: each distinct source material gets a pool of up to 512
 * renderers that share a copy of that material. Callers first obtain a pool key from
 * GetKeyForMaterial, then call AllocateRender each frame to claim capacity and write geometry into
 * the returned render. Update then shows and uploads each renderer that holds data, and hides and
 * clears each one that holds none. For non-static pools, Update also resets sizes, so capacity
 * must be claimed again every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using GOAP;

public class RenderManager<T> where T : IDotsRenderer, new()
{
    /// <summary>
    /// One pool per distinct source material; renderer slots are filled from index 0 upward with no
    /// gaps, which the early break in Update relies on.
    /// </summary>
    public class RenderPool
    {
        public class RenderDesc
        {
            /// <summary>
            /// Mirrors the game object's active state, so SetActive is only called when the state
            /// changes.
            /// </summary>
            public bool active;
            /// <summary>
            /// Units claimed in this renderer, checked against bufferSize; zeroed each Update for
            /// non-static pools and kept for static ones.
            /// </summary>
            public int size;
            public T render;
            public GameObject gameObject;
        }

        public const int MaxRenderersCount = 512;
        public readonly RenderDesc[] renders = new RenderDesc[MaxRenderersCount];
        public Material material;

        /// <summary>
        /// Unit capacity of one renderer; each new render reserves four times this, one quad of
        /// four vertices per unit.
        /// </summary>
        public int bufferSize;
        public bool isStatic;
        public string name;
    }

    private const int MaxRenderDescsCount = 32;

    public static RenderManager<T> instance;

    private int rendersCount;
    private readonly RenderPool[] renderPools = new RenderPool[MaxRenderDescsCount];
    /// <summary>
    /// Maps a source material's instance ID to its index in renderPools.
    /// </summary>
    private readonly Dictionary<int, int> keys = new System.Collections.Generic.Dictionary<int, int>();

    public static void Init()
    {
        RenderManager<T>.instance = new RenderManager<T>();
        LevelManager.objectsTracker.AddTrackedObject(RenderManager<T>.instance, string.Empty);
    }

    public static void Destroy()
    {
        // Destroys the game objects but keeps the pool data; Init must run again before the
        // instance is used.
        for (int i = 0; i < RenderManager<T>.instance.rendersCount; ++i)
        {
            RenderPool pool = RenderManager<T>.instance.renderPools[i];
            for (int j = 0; j < RenderPool.MaxRenderersCount; ++j)
            {
                RenderPool.RenderDesc desc = pool.renders[j];
                if (desc == null)
                    continue;
                if (desc.gameObject != null)
                {
                    GameObject.Destroy(desc.gameObject);
                    desc.gameObject = null;
                    desc.render = default;
                }
            }
        }

        RenderManager<T>.instance = null;
    }

    public T AllocateRender(int materialId, int size)
    {
        RenderPool pool = renderPools[materialId];
        int index = 0;
        // The first empty slot or the first slot with room ends the scan, so earlier renderers are
        // filled before new ones are made.
        for (; index < RenderPool.MaxRenderersCount; ++index)
        {
            RenderPool.RenderDesc renderDesc = pool.renders[index];
            if (renderDesc == null)
                break;
            // With bufferSize 4000 and size 1, slot 0 holding 4000 fails this check, so the unit
            // goes to slot 1.
            if (renderDesc.size + size <= pool.bufferSize)
                break;
        }

        if (index == RenderPool.MaxRenderersCount)
        {
            Debug.LogError("Can't allocate new render. Buffer is full: " + RenderPool.MaxRenderersCount);
            return default;
        }

        if (pool.renders[index] == null)
        {
            T render = new T();
            render.Reserve(pool.bufferSize * 4);
            string rendererName = pool.name + "_" + pool.material.name + "_" + index;
            pool.renders[index] = new RenderPool.RenderDesc
            {
                gameObject = GOAP.RenderObjectsPool.instance.RegRenderer(render.Mesh, pool.material, rendererName),
                active = false,
                render = render
            };
            // Starts hidden; UpdateRenderer shows it once its size is above zero.
            pool.renders[index].gameObject.SetActive(false);
        }

        // Capacity is claimed even for an existing render; the caller appends its geometry after
        // whatever the render already holds.
        pool.renders[index].size += size;
        return pool.renders[index].render;
    }

    public void DestroyRenderForMaterial(int key)
    {
        RenderPool pool = renderPools[key];
        for (int i = 0; i < RenderPool.MaxRenderersCount; ++i)
        {
            RenderPool.RenderDesc desc = pool.renders[i];
            if (desc == null)
                continue;
            if (desc.gameObject != null)
            {
                GameObject.Destroy(desc.gameObject);
                desc.gameObject = null;
                desc.render.Clear();
                desc.render = default;
            }

            // Every slot becomes empty, so the next AllocateRender builds new renderers starting
            // at slot 0.
            pool.renders[i] = null;
        }
    }
    public void ClearMaterial(int key)
    {
        RenderPool pool = renderPools[key];
        for (int index = 0; index < RenderPool.MaxRenderersCount; ++index)
        {
            RenderPool.RenderDesc desc = pool.renders[index];
            if (desc == null)
                continue;
            // Clears geometry only; slots, game objects and sizes remain.
            desc.render.Clear();
        }
    }

    public void ConfigureLightmap(int key)
    {
        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(renderPools[key].material);
    }

    public void UpdateTintColor(int key, Color lightColor)
    {
        if (renderPools[key] != null)
            renderPools[key].material.SetColor("_Diffuse", lightColor);
    }

    public int GetKeyForMaterial(Material keyMat, int bufferSize, string name, string newShader = "", bool isStatic = false)
    {
        // A repeated material returns its existing key, and the bufferSize, name, shader and
        // isStatic of the later call are ignored.
        if (!keys.TryGetValue(keyMat.GetInstanceID(), out int key))
        {
            // Tint and shader changes apply to this copy and leave the caller's material
            // untouched.
            Material renderingMaterial = new Material(keyMat);
            renderingMaterial.CopyPropertiesFromMaterial(keyMat);
            if (!string.IsNullOrEmpty(newShader))
                renderingMaterial.shader = Shader.Find(newShader);

            // Keys are handed out in order, so at most 32 distinct materials fit in renderPools.
            key = rendersCount++;
            renderPools[key] = new RenderPool
            {
                material = renderingMaterial,
                bufferSize = bufferSize,
                name = name,
                isStatic = isStatic
            };
            keys[keyMat.GetInstanceID()] = key;
        }

        return key;
    }

    void UpdateRenderer(RenderPool.RenderDesc desc, bool reset)
    {
        // Size is the only signal: a renderer that claimed nothing this frame is hidden and
        // emptied.
        if (desc.size > 0)
        {
            if (!desc.active)
            {
                desc.active = true;
                desc.gameObject.SetActive(true);
            }
            desc.render.Update(reset);
        }
        else
        {
            if (desc.active)
            {
                desc.gameObject.SetActive(false);
                desc.active = false;
            }

            desc.render.Clear();
        }
    }

    public void Update()
    {
        for (int i = 0; i < RenderManager<T>.instance.rendersCount; ++i)
        {
            RenderPool pool = renderPools[i];
            for (int j = 0; j < RenderPool.MaxRenderersCount; ++j)
            {
                // Slots are filled without gaps, so the first empty one ends the pool.
                if (pool.renders[j] == null)
                    break;

                // Static pools skip empty renderers, so their contents stay untouched until
                // capacity is claimed again.
                if (!pool.isStatic || pool.renders[j].size > 0)
                    UpdateRenderer(pool.renders[j], !pool.isStatic);
                // Zeroing here means non-static pools need a fresh AllocateRender every frame to
                // stay visible.
                if (!pool.isStatic)
                    pool.renders[j].size = 0;
            }
        }
    }
}
