/*
 * Replaces the object's mesh at start with a copy whose vertices are collapsed onto the local Y
 * axis, with each vertex's horizontal offset stored in its normal. It also swaps in a material
 * built on the "UltimateGenerals/Building3D" shader that keeps the previous main texture. The
 * original mesh is kept so OnDestroy can put it back and CollisionMesh can return it. Update
 * pushes the current building light colour into that material every frame.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent( typeof( MeshFilter ) ), RequireComponent( typeof( MeshRenderer ) )]
public class Building3DPlaceholder : MonoBehaviour {
	private Material mat;
	private Mesh meshToRestore;

	/// <summary>
	/// Event function is called after all scripts have been initialized
	/// </summary>
	[UsedImplicitly]
	private void Start() {
		// Any failure during setup is logged with the active scene name and whether
		// TerrainModifiersManager.instance is null, instead of propagating.
		try {
			mat = new Material( Shader.Find( "UltimateGenerals/Building3D" ) ) {
				mainTexture = GetComponent<Renderer>().sharedMaterial.mainTexture
			};

			GetComponent<Renderer>().sharedMaterial = mat;

			GetComponent<MeshFilter>().sharedMesh = BuildMesh();

			TerrainModifiersManager.instance.ConfigureLightmapFor( mat );
		}
		catch {
			Debug.LogException(
						  new Exception( "Scene:" + SceneManager.GetActiveScene().name + " " +
										 (TerrainModifiersManager.instance == null).ToString() )
					  );
		}
	}

	[UsedImplicitly]
	private void OnDestroy() {
		GetComponent<MeshFilter>().sharedMesh = meshToRestore;
	}

	[UsedImplicitly]
	private void Update() {
		mat.SetColor( "_Diffuse", RuntimeVars.buildingLightColor );
	}

	/// <summary>
	/// meshToRestore is captured only on the first call, so later calls still start from the
	/// original mesh, though each call multiplies localScale by buildingScale again.
	/// </summary>
	public Mesh BuildMesh() {
		if (meshToRestore == null) {
			meshToRestore = GetComponent<MeshFilter>().sharedMesh;
		}

		Mesh original = meshToRestore;

		Vector3 pos = transform.position;

		if (PlayerPreferences.instance != null) {
			transform.localScale *= PlayerPreferences.instance.buildingScale;
			pos.y *= TerrainController.instance.scaleY;
		}

		transform.position = pos;

		string copyName = "preview_" + original.name;
		// lossyScale is read after the scaling above, so the collapsed heights include the
		// building scale; only the X component is used.
		float absoluteScale = transform.lossyScale.x;

		original = Instantiate( original );
		original.name = copyName;

		Vector3[] vertices = original.vertices;
		Vector3[] normals = new Vector3[vertices.Length];
		Bounds rendererBounds = new Bounds( Vector3.zero, Vector3.one );

		// Example: vertex (2, 3, -1) with absoluteScale 0.5 gets normal (2, 0, -1) and position
		// (0, 1.5, 0). The bounds grow from the original, unscaled vertices.
		for (int i = 0; i < vertices.Length; i++) {
			rendererBounds.Expand( vertices[i] );
			normals[i] = new Vector3( vertices[i].x, 0, vertices[i].z );
			vertices[i] = new Vector3( 0, vertices[i].y * absoluteScale, 0 );
		}

		original.normals = normals;
		original.vertices = vertices;

		// The bounds are widened by 100 in each dimension beyond the original vertex extent.
		rendererBounds.Expand( 100 );
		original.bounds = rendererBounds;

		return original;
	}

	public Mesh CollisionMesh {
		get { return meshToRestore; }
	}
}
