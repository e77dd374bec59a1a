/*
 * Marks a single tree placed in a scene. Validate gives it a preview quad and material and calls
 * UpdateMesh to size the quad from the texture. At runtime, Start hands the tree to TreesManager
 * and removes the marker.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class TreePlaceholder : MonoBehaviour
{
    public Texture2D texture;
    public Texture2D blendTexture;
    public float scale = 1f;
    [Range(0f, 1f)]
    public float tint = 1f;
    public bool autoSnapping = true;

    [UsedImplicitly]
    private void Start()
    {
        // Without a texture the placeholder adds no tree and is not destroyed.
        if (texture == null) return;
        if (blendTexture == null) Debug.Log("BlendTexture is NULL");

        var pos = transform.localPosition;
        // A missing blend texture falls back to the main texture.
        MonoBehaviourSingleton<TreesManager>.instance.AddTree(texture, blendTexture != null ? blendTexture : texture, pos, scale, tint);
        Destroy(gameObject);
    }

    public void UpdateMesh()
    {
        var mesh = GetComponent<MeshFilter>().sharedMesh;

        var uvs = new[]
        {
            new Vector2(1f, 0f),
            new Vector2(0f, 0f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f)
        };

        var position = transform.position;
        // The normals carry the object's world position rather than a direction.
        var normals = new[] {position, position, position, position};

        // The quad is pivoted at its bottom centre: a 64x128 texture at scale 1 spans x from -32
        // to 32 and y from 0 to 128.
        var halfWidth = 0.5f * texture.width;
        var texHeight = (float) texture.height;
        var verts = new[]
        {
            new Vector3(-halfWidth, 0f, 0f) * scale,
            new Vector3(halfWidth, 0f, 0f) * scale,
            new Vector3(halfWidth, texHeight, 0f) * scale,
            new Vector3(-halfWidth, texHeight, 0f) * scale
        };
        for (var i = 0; i < verts.Length; i++)
        {
            // Vertex z holds the tint instead of depth.
            verts[i].z = tint;
        }

        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = new[] {0, 1, 2, 0, 2, 3};
        mesh.RecalculateBounds();
    }

    public void Validate()
    {
        if (texture == null) return;

        transform.localScale = new Vector3(1f, 1f, 1.001f);

        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter.sharedMesh == null)
        {
            meshFilter.sharedMesh = new Mesh();
        }

        var rend = GetComponent<Renderer>();
        if (rend.sharedMaterial == null)
        {
            rend.sharedMaterial = new Material(Shader.Find("UltimateGenerals/Tree"));
            rend.shadowCastingMode = ShadowCastingMode.Off;
            rend.receiveShadows = false;
        }

        rend.sharedMaterial.mainTexture = texture;
        // Fills _BlendTex only when the shader has that property and it is still empty.
        if (rend.sharedMaterial.HasProperty("_BlendTex") && rend.sharedMaterial.GetTexture("_BlendTex") == null)
        {
            rend.sharedMaterial.SetTexture("_BlendTex", texture);
        }

        var savedPosition = transform.position;
        // Moving to the origin first makes UpdateMesh write zero vectors into the normals; the
        // position is restored afterwards.
        transform.position = Vector3.zero;
        UpdateMesh();
        transform.position = savedPosition;
    }
}
