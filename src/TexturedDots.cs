/*
 * Builds one dynamic mesh of four-vertex quads from dots, billboards and placeholders. Reserve
 * allocates fixed-size vertex, per-vertex-data and index arrays. AddDot, or Allocate followed by
 * AddBillboards or AddPlaceholders, writes quads and advances numVerts. Update uploads the arrays
 * and grows or trims the triangle list to match numVerts. Passing reset to Update rewinds the
 * count, so the next frame refills the same buffers from slot zero.
 */
using System;
using UnityEngine;

public class TexturedDots : IDotsRenderer {
	Mesh currentMesh;

	/// <summary>
	/// Reserve fixes the length; only the first numVerts entries are current, but Update uploads
	/// the whole array.
	/// </summary>
	public Vector3[] verts;
	/// <summary>
	/// Uploaded as the mesh normals: x and y hold the quad corner coordinate and z holds the alpha.
	/// </summary>
	Vector3[] uvColor;
	/// <summary>
	/// Six entries per quad, that is 1.5 per vertex; entries past numFiledIndexes are zero.
	/// </summary>
	int[] indexes;
	public int numVerts;

	/// <summary>
	/// Number of index entries that currently describe triangles, so Update writes only quads added
	/// since its last change.
	/// </summary>
	private int numFiledIndexes;

	public TexturedDots () {
	}

	/// <summary>
	/// Rewinds only the write position; the next Update zeroes the index entries past the new
	/// count.
	/// </summary>
	public void Clear () {
		numVerts = 0;
	}

	public Mesh Mesh {
		get {
			return currentMesh;
		}
	}

	/// <summary>
	/// Replaces the mesh and every array. For example, 400 vertices give 600 indices, enough for
	/// 100 quads. Any exception is logged and swallowed, which can leave some fields reassigned and
	/// others not.
	/// </summary>
	public void Reserve (int numVertsToReserv) {
		numVerts = 0;
		numFiledIndexes = 0;
		try {
			currentMesh = new Mesh ();
			verts = new Vector3[numVertsToReserv];
			uvColor = new Vector3[numVertsToReserv];
			indexes = new int[numVertsToReserv * 3 / 2];
			currentMesh.MarkDynamic ();
			currentMesh.Clear ();
			currentMesh.bounds = MonoBehaviourSingleton<TerrainModifiersManager>.instance.gameBounds;
			Array.Clear (indexes, 0, numVertsToReserv * 3 / 2);
		}
		catch (Exception) {
			Debug.LogError ("Failed to reserve " + numVertsToReserv);
		}
	}

	/// <summary>
	/// Nothing checks capacity, so four free slots must exist. dd holds twelve floats: x offsets
	/// come from entries 0, 3, 6 and 9, and z offsets from entries 2, 5, 8 and 11. Its y entries
	/// are ignored, and all four corners sit at p.y.
	/// </summary>
	public void AddDot (ref Vector3 p, float[] dd, float transpFactor = 1) {
		uvColor[numVerts] = new Vector3 (0, 0, transpFactor);
		uvColor[numVerts + 1] = new Vector3 (0, 1, transpFactor);
		uvColor[numVerts + 2] = new Vector3 (1, 1, transpFactor);
		uvColor[numVerts + 3] = new Vector3 (1, 0, transpFactor);
		verts[numVerts].x = p.x + dd[0];
		verts[numVerts].y = p.y;
		verts[numVerts].z = p.z + dd[2];
		verts[numVerts + 1].x = p.x + dd[3];
		verts[numVerts + 1].y = p.y;
		verts[numVerts + 1].z = p.z + dd[5];
		verts[numVerts + 2].x = p.x + dd[6];
		verts[numVerts + 2].y = p.y;
		verts[numVerts + 2].z = p.z + dd[8];
		verts[numVerts + 3].x = p.x + dd[9];
		verts[numVerts + 3].y = p.y;
		verts[numVerts + 3].z = p.z + dd[11];
		numVerts += 4;
	}

	/// <summary>
	/// The corner UV order is mirrored compared with the ref overload. When snap is set, each
	/// corner passes through AdjustHeight with argument 1 after placement.
	/// </summary>
	public void AddDot (Vector3 p, float[] dd, float transpFactor = 1, bool snap = false) {
		uvColor[numVerts] = new Vector3 (1, 1, transpFactor);
		uvColor[numVerts + 1] = new Vector3 (0, 1, transpFactor);
		uvColor[numVerts + 2] = new Vector3 (0, 0, transpFactor);
		uvColor[numVerts + 3] = new Vector3 (1, 0, transpFactor);
		verts[numVerts].x = p.x + dd[0];
		verts[numVerts].y = p.y;
		verts[numVerts].z = p.z + dd[2];
		verts[numVerts + 1].x = p.x + dd[3];
		verts[numVerts + 1].y = p.y;
		verts[numVerts + 1].z = p.z + dd[5];
		verts[numVerts + 2].x = p.x + dd[6];
		verts[numVerts + 2].y = p.y;
		verts[numVerts + 2].z = p.z + dd[8];
		verts[numVerts + 3].x = p.x + dd[9];
		verts[numVerts + 3].y = p.y;
		verts[numVerts + 3].z = p.z + dd[11];
		if (snap) {
			TerrainController.instance.AdjustHeight (ref verts[numVerts], 1);
			TerrainController.instance.AdjustHeight (ref verts[numVerts + 1], 1);
			TerrainController.instance.AdjustHeight (ref verts[numVerts + 2], 1);
			TerrainController.instance.AdjustHeight (ref verts[numVerts + 3], 1);
		}
		numVerts += 4;
	}

	/// <summary>
	/// The second and third vertices take corner2 and corner1 verbatim, so only dd entries 0, 2, 9
	/// and 11 are read.
	/// </summary>
	public void AddDot (Vector3 p, Vector3 corner1, Vector3 corner2, float[] dd, float transpFactor = 1) {
		uvColor[numVerts] = new Vector3 (1, 1, transpFactor);
		uvColor[numVerts + 1] = new Vector3 (0, 1, transpFactor);
		uvColor[numVerts + 2] = new Vector3 (0, 0, transpFactor);
		uvColor[numVerts + 3] = new Vector3 (1, 0, transpFactor);
		verts[numVerts].x = p.x + dd[0];
		verts[numVerts].y = p.y;
		verts[numVerts].z = p.z + dd[2];
		verts[numVerts + 1] = corner2;
		verts[numVerts + 2] = corner1;
		verts[numVerts + 3].x = p.x + dd[9];
		verts[numVerts + 3].y = p.y;
		verts[numVerts + 3].z = p.z + dd[11];
		numVerts += 4;
	}

	public int Allocate (int numPoints) {
		// Converts a quad count to a vertex count. For example, with numVerts 8 and 3 quads, 12
		// slots are claimed, 8 is returned and numVerts becomes 20. On overflow it returns -1 and
		// leaves numVerts unchanged.
		numPoints <<= 2;
		if (numVerts + numPoints > verts.Length) {
			Debug.LogError ("<color=red>" + numVerts + " + " + numPoints + " > " + verts.Length + "</color>");
			return -1;
		}
		var res = numVerts;
		numVerts += numPoints;

		return res;
	}

	/// <summary>
	/// Fills slots claimed by Allocate, starting at offset. Dot.pos x maps to world x, Dot.pos y
	/// maps to world z, and altitude becomes the height.
	/// </summary>
	public void AddBillboards (Dot[] dots, Vector3 posOffset, float[] dd, int offset, int numPoints) {
		for (int i = 0; i < numPoints; i++) {
			Dot d = dots[i];
			float a = d.renderAlpha;
			// A skipped dot does not advance offset, so the quads that are drawn pack at the start
			// of the claimed range, and leftover slots keep their earlier contents.
			if (a <= 0 || !d.showHightlight)
				continue;

			var p = d.pos;
			var alt = d.altitude;
			verts[offset].x = p.x + posOffset.x + dd[0];
			verts[offset + 1].x = p.x + posOffset.x + dd[3];
			verts[offset + 2].x = p.x + posOffset.x + dd[6];
			verts[offset + 3].x = p.x + posOffset.x + dd[9];
			verts[offset].y = alt;
			verts[offset + 1].y = alt;
			verts[offset + 2].y = alt;
			verts[offset + 3].y = alt;
			verts[offset].z = p.y + posOffset.z + dd[2];
			verts[offset + 1].z = p.y + posOffset.z + dd[5];
			verts[offset + 2].z = p.y + posOffset.z + dd[8];
			verts[offset + 3].z = p.y + posOffset.z + dd[11];
			uvColor[offset].x = 0;
			uvColor[offset].y = 1;
			uvColor[offset + 1].x = 1;
			uvColor[offset + 1].y = 1;
			uvColor[offset + 2].x = 1;
			uvColor[offset + 2].y = 0;
			uvColor[offset + 3].x = 0;
			uvColor[offset + 3].y = 0;
			uvColor[offset].z = uvColor[offset + 1].z = uvColor[offset + 2].z = uvColor[offset + 3].z = a;
			offset += 4;
		}
	}

	public void AddPlaceholders (Vector2[] placeholders, Vector3 posOffset, float[] dd, int offset, int numPoints, float step) {
		for (int i = 0; i < numPoints; i++) {
			// Samples the placeholder array at stride step. For example, step 2.5 reads entries 0,
			// 2, 5 and 7. An index past the end is skipped without advancing offset.
			int idx = (int)(i * step);
			if (idx >= placeholders.Length) {
				continue;
			}
			var p = placeholders[idx];
			// Places the quad 5 units above the terrain height at its x/z position.
			var alt = TerrainController.instance.GetHeight (p.x, p.y) + 5;
			verts[offset].x = p.x + posOffset.x + dd[0];
			verts[offset + 1].x = p.x + posOffset.x + dd[3];
			verts[offset + 2].x = p.x + posOffset.x + dd[6];
			verts[offset + 3].x = p.x + posOffset.x + dd[9];
			verts[offset].y = alt;
			verts[offset + 1].y = alt;
			verts[offset + 2].y = alt;
			verts[offset + 3].y = alt;
			verts[offset].z = p.y + posOffset.z + dd[2];
			verts[offset + 1].z = p.y + posOffset.z + dd[5];
			verts[offset + 2].z = p.y + posOffset.z + dd[8];
			verts[offset + 3].z = p.y + posOffset.z + dd[11];
			uvColor[offset].x = 0;
			uvColor[offset].y = 1;
			uvColor[offset + 1].x = 1;
			uvColor[offset + 1].y = 1;
			uvColor[offset + 2].x = 1;
			uvColor[offset + 2].y = 0;
			uvColor[offset + 3].x = 0;
			uvColor[offset + 3].y = 0;
			uvColor[offset].z = uvColor[offset + 1].z = uvColor[offset + 2].z = uvColor[offset + 3].z = 1;
			offset += 4;
		}
	}

	/// <summary>
	/// Assigns vertices and normals on every call. Triangles and bounds are reassigned only when
	/// the quad count has changed.
	/// </summary>
	public void Update (bool reset) {
		currentMesh.vertices = verts;
		currentMesh.normals = uvColor;

		// For example, 40 vertices give 60 indices, which is 10 quads.
		int maxIdxs = numVerts * 3 >> 1;
		if (numFiledIndexes != maxIdxs) {
			if (numFiledIndexes < maxIdxs) {
				int maxSymbols = maxIdxs / 6;
				int numFilledSymbols = numFiledIndexes / 6;
				// Writes two triangles, (0,1,2) and (0,2,3), for each new quad only.
				for (int dotOffset = numFilledSymbols; dotOffset < maxSymbols; dotOffset++) {
					int dotIndexOffset = dotOffset * 6;
					int vertOffset = dotOffset * 4;
					indexes[dotIndexOffset] = vertOffset;
					indexes[dotIndexOffset + 1] = vertOffset + 1;
					indexes[dotIndexOffset + 2] = vertOffset + 2;
					indexes[dotIndexOffset + 3] = vertOffset;
					indexes[dotIndexOffset + 4] = vertOffset + 2;
					indexes[dotIndexOffset + 5] = vertOffset + 3;
				}
            }
			else {
				// When the count shrinks, the trailing indices are zeroed so those triangles
				// collapse onto vertex 0.
				Array.Clear (indexes, maxIdxs, numFiledIndexes - maxIdxs);
            }
			numFiledIndexes = maxIdxs;
			currentMesh.triangles = indexes;
			currentMesh.bounds = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBounds;
		}

		// The count is rewound after the upload, so the index buffer built here stays valid for
		// the refill.
		if (reset)
			numVerts = 0;
	}
}
