/*
 * Holds one scene object named RenderPool, under which standalone mesh renderers are created. Init
 * must run once before RegRenderer; a second Init throws. Destroy removes the parent object, and
 * Unity removes every child with it; it also clears the instance so Init can run again.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace GOAP
{
    public class RenderObjectsPool
    {
        private const string RenderPoolName = "RenderPool";
        
        public static RenderObjectsPool instance;
        
        private readonly GameObject renderPool;

        private RenderObjectsPool()
        {
            renderPool = new GameObject(RenderPoolName);
        }

        public static void Init()
        {
            if (instance != null)
                throw new System.Exception("Duplicate init");
            instance = new RenderObjectsPool();
            // The instance is registered with the level's object tracker right after creation.
            LevelManager.objectsTracker.AddTrackedObject(instance);
        }

        public void Destroy()
        {
            Object.Destroy(renderPool);
            instance = null;
        }
        
        public GameObject RegRenderer(Mesh mesh, Material material, string name = "default")
        {
            GameObject go = new GameObject(name);
            // Parenting under the pool object keeps every created renderer inside the hierarchy
            // that Destroy removes.
            go.transform.parent = renderPool.transform;
            
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = material;
            // Renderers made here neither cast nor receive shadows.
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            
            return go;
        }
    }
}
