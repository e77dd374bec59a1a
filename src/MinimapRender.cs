/*
 * Renders the battle minimap through an orthographic top-down camera sized to the game bounds, and
 * draws unit, objective and camera markers after each camera render. Init must be called first: it
 * sets up the render texture and camera placement. It also sets the world-units-per-pixel scale
 * and the shared quad mesh and material that every marker draw uses. Markers are drawn by
 * temporarily moving and rescaling each object's transform, taking its matrix and restoring it.
 * GetMinimap is a separate static helper that renders one snapshot of given bounds with a
 * temporary camera.
 */
using System;
using GOAP;
using JetBrains.Annotations;
using MapPoint;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[RequireComponent( typeof( Camera ) )]
public class MinimapRender : MonoBehaviour {
	public float relativeScale = 1.5f;
	public float cameraMarkerScale = 0.5f;
	public int textureScale = 100;

	public int targetWidth = 170;
	public int targetHeight = 238;

	public Texture2D northTexture;
	public Texture2D southTexture;
	public Texture2D selectedTexture;
	public Texture2D northObjPointTexture;
	public Texture2D southObjPointTexture;
	public Texture2D neutralObjPointTexture;
	public Texture2D cameraMarkerTexture;
	public float cameraMarkerOffset;

	/// <summary>
	/// World units per minimap pixel, set in Init; marker sizes are texture pixel sizes times this.
	/// </summary>
	private float scale = 1f;

	private Mesh mesh;
	private Material mat;

	[NonSerialized] public Camera orthoCamera;

	public void Init() {
		// A negative mip bias selects sharper mip levels for the small marker textures.
		northTexture.mipMapBias = -1f;
		southTexture.mipMapBias = -1f;
		selectedTexture.mipMapBias = -1f;
		northObjPointTexture.mipMapBias = -1f;
		southObjPointTexture.mipMapBias = -1f;
		neutralObjPointTexture.mipMapBias = -1f;
		cameraMarkerTexture.mipMapBias = -1f;

		orthoCamera = GetComponent<Camera>();

		int tw = (int)TerrainModifiersManager.instance.gameBounds.size.x;
		int th = (int)TerrainModifiersManager.instance.gameBounds.size.z;
		float tileW = tw / TerrainController.PATCH_SIZE;
		float tileH = th / TerrainController.PATCH_SIZE;
		float rw = tileW * textureScale;
		float rh = tileH * textureScale;

		// Example: rw 3000 and rh 2000 against 170x238 gives 17.6 > 8.4, so the map is wider; w =
		// 170 and h = 2000*170/3000 ≈ 113.
		bool isWider = rw / targetWidth > rh / targetHeight;

		float w = !isWider
			? (rw * targetHeight / rh)
			: targetWidth;

		float h = !isWider
			? targetHeight
			: (rh * targetWidth / rw);

		orthoCamera.targetTexture = new RenderTexture( (int)w, (int)h, 24 );
		orthoCamera.orthographic = true;
		// Orthographic size is half the visible height; the aspect set below covers the width.
		orthoCamera.orthographicSize = tileH * TerrainController.PATCH_SIZE * 0.5f;
		orthoCamera.aspect = rw / rh;

		orthoCamera.transform.rotation = Quaternion.Euler( 90, 0, 0 );
		orthoCamera.transform.position = new Vector3(
			TerrainModifiersManager.instance.gameBounds.min.x + tw * 0.5f,
			100f,
			TerrainModifiersManager.instance.gameBounds.min.z + th * 0.5f
		);

		// In the wider example above this is tw / 170, matching the pixel width that was fixed to
		// targetWidth.
		scale = !isWider ? (float)th / targetHeight : (float)tw / targetWidth;

		mat = new Material( Shader.Find( "Unlit/Transparent" ) );
		InitQuadMeshes();
	}

	/// <summary>
	/// Unselected units are drawn first and selected units after, with the selection texture over
	/// them. Only units on the player's side or marked VisibleToEnemy are shown. Hidden objective
	/// points are skipped, and the camera marker is drawn last.
	/// </summary>
	[UsedImplicitly]
	protected void OnPostRender() {
		for (int i = 0; i < UnitManager.instance.unitsCount; i++) {
			UnitModel unit = UnitManager.instance.units[i];
			if (!unit.IsValid || unit.Selected) {
				continue;
			}

			if (unit.side == RuntimeVars.playerSide
				|| unit.State( EUnitState.VisibleToEnemy )) {
				RenderUnit( unit, unit.Side == ESide.North ? northTexture : southTexture );
			}
		}

		for (int i = 0; i < UnitManager.instance.unitsCount; i++) {
			UnitModel unit = UnitManager.instance.units[i];
			if (!unit.IsValid || !unit.Selected) {
				continue;
			}

			if (unit.side == RuntimeVars.playerSide
				|| unit.State( EUnitState.VisibleToEnemy )) {
				RenderUnit( unit, unit.Side == ESide.North ? northTexture : southTexture );
				RenderUnit( unit, selectedTexture );
			}
		}

		for (int i = 0; i < ObjectivesManager.instance.activePoints.Count; i++) {
			ObjectivePoint point = ObjectivesManager.instance.activePoints[i];
			if (point.isHidden) {
				continue;
			}

			RenderObjectivePoint( point, point.Side );
		}

		RenderCameraMarker();
	}

	void RenderCameraMarker() {
		Vector3 wp = Camera.main.transform.position;
		wp.y = 10;
		// cameraMarkerOffset shifts the marker along world Z from the main camera position.
		wp.z += cameraMarkerOffset;
		Matrix4x4 m = Matrix4x4.TRS(
			wp,
			Quaternion.identity,
			new Vector3( cameraMarkerTexture.width, 1, cameraMarkerTexture.height ) * scale *
			cameraMarkerScale
		);
		mat.mainTexture = cameraMarkerTexture;
		mat.SetPass( 0 );
		Graphics.DrawMeshNow( mesh, m );
	}

	/// <summary>
	/// The point's rotation is set to identity and not restored. Side values other than the three
	/// handled keep whatever texture the material last had.
	/// </summary>
	void RenderObjectivePoint( MonoBehaviour point, ESide side ) {
		Vector3 p = point.transform.position;
		Vector3 ls = point.transform.localScale;
		point.transform.rotation = Quaternion.identity;
		point.transform.localScale = new Vector3(
			neutralObjPointTexture.width, 1, neutralObjPointTexture.height
		) * scale * relativeScale;
		point.transform.position = new Vector3( p.x, 30, p.z );
		Matrix4x4 m = point.transform.localToWorldMatrix;

		switch (side) {
			case ESide.Neutral:
				mat.mainTexture = neutralObjPointTexture;
				break;

			case ESide.South:
				mat.mainTexture = southObjPointTexture;
				break;

			case ESide.North:
				mat.mainTexture = northObjPointTexture;
				break;
		}

		mat.SetPass( 0 );
		Graphics.DrawMeshNow( mesh, m );
		point.transform.position = p;
		point.transform.localScale = ls;
	}

	/// <summary>
	/// Only scale and position are overridden and then restored, so the marker keeps the unit's
	/// rotation.
	/// </summary>
	void RenderUnit( UnitModel unit, Texture2D texture ) {
		Vector3 p = unit.transform.position;
		Vector3 ls = unit.transform.localScale;
		unit.transform.localScale =
			new Vector3( texture.width, 1, texture.height ) * scale * relativeScale;
		unit.transform.position = new Vector3( p.x, 13, p.z );
		Matrix4x4 m = unit.transform.localToWorldMatrix;
		mat.mainTexture = texture;
		mat.SetPass( 0 );
		Graphics.DrawMeshNow( mesh, m );
		unit.transform.localScale = ls;
		unit.transform.position = p;
	}

	/// <summary>
	/// The quad is a unit square in the XZ plane centred on the origin, so a TRS scale gives its
	/// size in world units and the position gives its centre.
	/// </summary>
	void InitQuadMeshes() {
		mesh = new Mesh();
		Vector3[] vs = new Vector3[4];
		vs[0] = new Vector3( -0.5f, 0, -0.5f );
		vs[1] = new Vector3( 0.5f, 0, -0.5f );
		vs[2] = new Vector3( 0.5f, 0, 0.5f );
		vs[3] = new Vector3( -0.5f, 0, 0.5f );

		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2( 0, 0 );
		uvs[1] = new Vector2( 1, 0 );
		uvs[2] = new Vector2( 1, 1 );
		uvs[3] = new Vector2( 0, 1 );

		int[] trs = new int[6];
		trs[0] = 0;
		trs[1] = 2;
		trs[2] = 1;
		trs[3] = 0;
		trs[4] = 3;
		trs[5] = 2;
		mesh.vertices = vs;
		mesh.triangles = trs;
		mesh.uv = uvs;
	}

	/// <summary>
	/// Renders only Layer.MinimapMask from 5000 units up with a far clip of 6000, at 150 pixels per
	/// patch. The temporary camera object is destroyed after one Render, and the returned
	/// RenderTexture is not released here.
	/// </summary>
	public static RenderTexture GetMinimap( Bounds renderBounds ) {
		int scale = 150;
		GameObject go = new GameObject( "MinimapRender" );
		Camera cam = go.AddComponent<Camera>();

		int tw = (int)renderBounds.size.x;
		int th = (int)renderBounds.size.z;
		int tileW = Mathf.RoundToInt( tw / TerrainController.PATCH_SIZE );
		int tileH = Mathf.RoundToInt( th / TerrainController.PATCH_SIZE );
		int rw = tileW * scale;
		int rh = tileH * scale;

		RenderTexture rt = new RenderTexture( rw, rh, 24 );
		cam.targetTexture = rt;
		cam.orthographic = true;
		cam.cullingMask = Layer.MinimapMask;
		cam.orthographicSize = th * 0.5f;
		cam.aspect = (float)rw / rh;

		cam.transform.rotation = Quaternion.Euler( 90, 0, 0 );
		cam.transform.position =
			new Vector3( renderBounds.center.x, 5000, renderBounds.center.z );
		cam.farClipPlane = 6000f;
		cam.Render();
		cam.targetTexture = null;
		UnityEngine.Object.Destroy( go );

		return rt;
	}
}
