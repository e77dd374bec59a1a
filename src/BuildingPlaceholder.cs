/*
 * Swaps a building's shared mesh for a copy whose vertex channels carry data rather than plain
 * geometry: normals keep the original positions, while vertices hold per-point edge vectors in x
 * and y and the height of the building's pivot above the ground under each vertex in z. Start
 * creates a per-building material, saves the source mesh, builds the new mesh and registers the
 * component with TerrainModifiersManager. BuildMesh also derives the two shadow vertices and a
 * shadow length from the configured edges. Update forwards the shared building light color to the
 * material only when it changes. CollisionMesh repeats the edge steps on the saved source mesh and
 * returns a flat world-space copy.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class BuildingPlaceholder : MonoBehaviour {

	/// <summary>
	/// An ordered pair of vertex indices into the source mesh; the edge vector runs from index0 to
	/// index1.
	/// </summary>
	[System.Serializable]
	public class Edge {
		public int index0;
		public int index1;
	}

	/// <summary>
	/// Names the vertex, pointIndex, whose vertex data receives the scaled vector of its edge.
	/// </summary>
	[System.Serializable]
	public class BillboardEdge {
		public Edge edge;
		public int pointIndex;
	}

	[HideInInspector]
	public bool debugRender = false;

	/// <summary>
	/// Set by BuildMesh in world space and swapped so that shadowVertex1 has the smaller z.
	/// </summary>
	[HideInInspector]
	public Vector3 shadowVertex1;
	[HideInInspector]
	public Vector3 shadowVertex2;

	[HideInInspector]
	public float shadowLength;

	public Vector2 buildingShadowOffset;

	public BillboardEdge shadowEdgeBottom = new BillboardEdge();
	public BillboardEdge shadowEdgeTop = new BillboardEdge();

	public float shadowLengthFactor = 1f;
	
	public List<BillboardEdge> edges = new List<BillboardEdge>();

	private Material mat;
	private Color lastColor;
	/// <summary>
	/// The mesh the filter held before BuildMesh replaced it, kept so CollisionMesh reads original
	/// positions and not the rebuilt data.
	/// </summary>
	private Mesh sourceMesh;

	[HideInInspector]
	public float alphaClip = 0.5f;

	[Range(0f, 1f)] public float shadowTranspFactor = 1f;

	[UsedImplicitly]
	private void Start() {
		// A new material per building, so the SetFloat and SetColor calls below change only this
		// renderer.
		var material = new Material(Shader.Find("UltimateGenerals/Building"));
		material.mainTexture = GetComponent<Renderer>().sharedMaterial.mainTexture;
		GetComponent<Renderer>().sharedMaterial = material;
		mat = material;
		mat.SetFloat("_AlphaClip", alphaClip);
		mat.mainTexture.mipMapBias = -1f;

		// Must be captured before the filter is overwritten on the next line.
		sourceMesh = GetComponent<MeshFilter>().sharedMesh;
		GetComponent<MeshFilter>().sharedMesh = BuildMesh();
		MonoBehaviourSingleton<TerrainModifiersManager>.instance.AddBuilding(this);
		MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(mat);
	}

	[UsedImplicitly]
	private void OnDestroy() {
        if (MonoBehaviourSingleton<TerrainModifiersManager>.instance != null) {
			MonoBehaviourSingleton<TerrainModifiersManager>.instance.RemoveBuilding(this);
        }
		debugRender = false;
	}

	[UsedImplicitly]
	private void Update() {
		var col = RuntimeVars.buildingLightColor;
		// Only rgb is compared, so alpha-only changes are ignored; lastColor starts as all zero,
		// so a pure black light color is never pushed.
		if (lastColor.r != col.r || lastColor.g != col.g || lastColor.b != col.b) {
			mat.SetColor("_Diffuse", col);
			lastColor = col;
		}
	}

	public Mesh BuildMesh() {
		var srcMesh = GetComponent<MeshFilter>().sharedMesh;
		var pos = transform.position;
		if (MonoBehaviourSingleton<PlayerPreferences>.instance != null) {
			// This multiplies the transform each time BuildMesh runs, so repeated calls compound
			// the scale.
			transform.localScale *= MonoBehaviourSingleton<PlayerPreferences>.instance.buildingScale;
			pos.y *= TerrainController.instance.scaleY;
		}
		transform.position = pos;

		if (srcMesh.name.Contains("preview_")) {
			Debug.LogError("Recursion is found");
		}
		var name = "preview_" + srcMesh.name;
		// Works on a copy so the shared mesh asset is left unchanged.
		srcMesh = (Mesh)Instantiate(srcMesh);
		srcMesh.name = name;

		var verts = srcMesh.vertices;

		var origVerts = new Vector3[verts.Length];

		// Starts as a unit box at the origin and grows to hold every original vertex; these bounds
		// are assigned at the end because the rebuilt vertices are no longer positions.
		Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
		for (var i = 0; i < verts.Length; ++i) {
			bounds.Expand(verts[i]);
			origVerts[i] = verts[i];
			verts[i] = new Vector3(0f, 0f, 1f);
		}

		// Example: index0 at (0,0,0), index1 at (0,2,0), lossyScale.x 1.5 gives verts[pointIndex]
		// = (0,3,0).
		for (var i = 0; i < edges.Count; ++i) {
			var edge = edges[i];
			verts[edge.pointIndex] = (origVerts[edge.edge.index1] - origVerts[edge.edge.index0]) * transform.lossyScale.x;
		}

		// A separate pass, so every edge vector above is taken from unmoved positions; continuing
		// the example, the point moves back by (0,3,0)/1.5 = (0,2,0).
		for (var i = 0; i < edges.Count; ++i) {
			var edge = edges[i];
			origVerts[edge.pointIndex] = origVerts[edge.pointIndex] - verts[edge.pointIndex] / transform.lossyScale.x;
		}

		for (var i = 0; i < origVerts.Length; ++i) {
			// Mesh x maps to negated world x and mesh y to world z; z gets pos.y minus the y that
			// AdjustHeight leaves in pos3d.
			var pos3d = new Vector3(pos.x - origVerts[i].x * transform.lossyScale.x, 0f, pos.z + origVerts[i].y * transform.lossyScale.x);
			RaycastUtil.AdjustHeight(ref pos3d);
			verts[i].z = pos.y - pos3d.y;
		}

        // Both pointIndex fields default to 0, so without configuration no shadow data is
        // computed.
        if (shadowEdgeBottom.pointIndex != shadowEdgeTop.pointIndex) {
			shadowVertex1 = transform.localToWorldMatrix.MultiplyPoint(origVerts[shadowEdgeBottom.pointIndex]);
			shadowVertex2 = transform.localToWorldMatrix.MultiplyPoint(origVerts[shadowEdgeTop.pointIndex]);

			if (shadowVertex1.z > shadowVertex2.z) {
				Vector3 tmp = shadowVertex2;
				shadowVertex2 = shadowVertex1;
				shadowVertex1 = tmp;
			}

			float maxLengthSq = 0f;
			foreach (var edge in edges) {
				float lengthSq = (verts[edge.edge.index1] - verts[edge.edge.index0]).sqrMagnitude;
				if (lengthSq > maxLengthSq) {
					maxLengthSq = lengthSq;
				}
			}

			shadowLength = Mathf.Sqrt(maxLengthSq) * shadowLengthFactor;
		}

		srcMesh.normals = origVerts;
		srcMesh.vertices = verts;
		// Bounds.Expand(float) grows the size by 100 on each axis.
		bounds.Expand(100f);
		srcMesh.bounds = bounds;
		return srcMesh;
	}

	/// <summary>
	/// Builds a new Mesh on every access: world positions of the moved points with y set to 0 and x
	/// shifted by the negated edge x, reusing the source triangles.
	/// </summary>
	public Mesh CollisionMesh {
		get {
			var pos = transform.position;

			MeshFilter meshFilter = GetComponent<MeshFilter>();
			var srcMesh = sourceMesh != null ? sourceMesh : meshFilter.sharedMesh;

			var verts = srcMesh.vertices;

			var mesh = new Mesh();
			var origVerts = new Vector3[verts.Length];

			for (var i = 0; i < verts.Length; ++i) {
				origVerts[i] = verts[i];
				verts[i] = new Vector3(0f, 0f, 1f);
			}


			for (var i = 0; i < edges.Count; ++i) {
				var edge = edges[i];
				verts[edge.pointIndex] = (origVerts[edge.edge.index1] - origVerts[edge.edge.index0]) * transform.lossyScale.x;
			}

			for (var i = 0; i < edges.Count; ++i) {
				var edge = edges[i];
				origVerts[edge.pointIndex] = origVerts[edge.pointIndex] - verts[edge.pointIndex] / transform.lossyScale.x;
			}

            for (var i = 0; i < origVerts.Length; ++i) {
				var pos3d = new Vector3(pos.x - origVerts[i].x * transform.localScale.x, 0f, pos.z + origVerts[i].y * transform.localScale.x);
				RaycastUtil.AdjustHeight(ref pos3d);
				verts[i].z = pos.y - pos3d.y;
			}

			var worldVerts = new Vector3[origVerts.Length];

			for (var i = 0; i < origVerts.Length; ++i) {
				var pos3d = transform.localToWorldMatrix.MultiplyPoint(origVerts[i]);
				pos3d.y = 0f;
				pos3d.x = pos3d.x - verts[i].x;
				worldVerts[i] = pos3d;
			}

			mesh.vertices = worldVerts;
			mesh.triangles = srcMesh.triangles;
			mesh.RecalculateBounds();

			return mesh;
		}
	}
}
