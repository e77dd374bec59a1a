/*
 * Builds one dynamic quad mesh for billboards, using the same Reserve, add and Update cycle as the
 * dot renderer. Each vertex holds only local corner offsets, with the tint in z. The quad's world
 * origin travels in the normals channel, and two UV sets carry separate texture rectangles. Update
 * uploads everything and keeps the triangle list matched to the current quad count.
 */
using System;
using UnityEngine;

public class TreeBillboard : IDotsRenderer {
	Mesh currentMesh;

	Vector3[] verts;
	Vector2[] uvs;
	Vector2[] uvs2;
	Vector3[] normals;
	int[] indexes;

	int numVerts = 0;
	/// <summary>
	/// Index entries currently forming triangles; Update compares this with the vertex count to
	/// decide whether to rebuild.
	/// </summary>
	int numFiledIndexes;

	public TreeBillboard () {
	}

	public void Clear () {
		numVerts = 0;
	}

	public Mesh Mesh {
		get {
			return currentMesh;
		}
	}

	/// <summary>
	/// A non-positive size is logged and leaves the previous mesh and arrays unchanged; errors
	/// during allocation are logged and swallowed.
	/// </summary>
	public void Reserve (int numVertsToReserv) {
		if (numVertsToReserv <= 0) {
			Debug.LogError ("Nothing to reserve. numVertsToReserv=" + numVertsToReserv);
			return;
		}
		numVerts = 0;
		numFiledIndexes = 0;
		try {
			currentMesh = new Mesh ();
			verts = new Vector3[numVertsToReserv];
			normals = new Vector3[numVertsToReserv];
			uvs = new Vector2[numVertsToReserv];
			uvs2 = new Vector2[numVertsToReserv];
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
	/// No capacity check is made; each call needs four free slots.
	/// </summary>
	public void AddDot (Vector3 origin, Rect uv1Rect, Rect uv2Rect, Vector2 scale, float tint) {
		uvs[numVerts].x = uv1Rect.xMax;
		uvs[numVerts].y = uv1Rect.yMin;
		uvs[numVerts + 1].x = uv1Rect.xMin;
		uvs[numVerts + 1].y = uv1Rect.yMin;
		uvs[numVerts + 2].x = uv1Rect.xMin;
		uvs[numVerts + 2].y = uv1Rect.yMax;
		uvs[numVerts + 3].x = uv1Rect.xMax;
		uvs[numVerts + 3].y = uv1Rect.yMax;

		uvs2[numVerts].x = uv2Rect.xMax;
		uvs2[numVerts].y = uv2Rect.yMin;
		uvs2[numVerts + 1].x = uv2Rect.xMin;
		uvs2[numVerts + 1].y = uv2Rect.yMin;
		uvs2[numVerts + 2].x = uv2Rect.xMin;
		uvs2[numVerts + 2].y = uv2Rect.yMax;
		uvs2[numVerts + 3].x = uv2Rect.xMax;
		uvs2[numVerts + 3].y = uv2Rect.yMax;

		// Every corner carries the same origin, so the quad's placement comes from the normals
		// channel, not from its vertices.
		normals[numVerts] = origin;
		normals[numVerts + 1] = origin;
		normals[numVerts + 2] = origin;
		normals[numVerts + 3] = origin;

		// Corners are relative to a bottom-centre pivot. For example, scale (4,10) spans x from -2
		// to 2 and y from 0 to 10. UV u runs from xMax down to xMin across that span.
		verts[numVerts] = new Vector3 (- 0.5f*scale.x, 0, 0);
		verts[numVerts + 1] = new Vector3 (0.5f * scale.x, 0, 0);
		verts[numVerts + 2] = new Vector3 (0.5f * scale.x, scale.y, 0);
		verts[numVerts + 3] = new Vector3 (-0.5f * scale.x, scale.y, 0);

		// The z component is overwritten with the tint instead of a depth offset.
		verts[numVerts].z = tint;
		verts[numVerts + 1].z = tint;
		verts[numVerts + 2].z = tint;
		verts[numVerts + 3].z = tint;

		numVerts += 4;
	}

	public void Update (bool reset) {
		currentMesh.vertices = verts;
		currentMesh.normals = normals;
		currentMesh.uv = uvs;
		currentMesh.uv2 = uvs2;

		// Each quad needs 6 indices; for example, 12 vertices give 18.
		int maxIdxs = numVerts * 3 >> 1;
		if (numFiledIndexes != maxIdxs) {
			if (numFiledIndexes < maxIdxs) {
				int maxSymbols = maxIdxs / 6;
				int numFilledSymbols = numFiledIndexes / 6;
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
				// When the count shrinks, the trailing indices are zeroed, collapsing the removed
				// triangles onto vertex 0.
				Array.Clear (indexes, maxIdxs, numFiledIndexes - maxIdxs);
			}
			numFiledIndexes = maxIdxs;
			currentMesh.triangles = indexes;
			currentMesh.bounds = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBounds;
		}

		// The count is rewound after the upload so the next frame refills from slot zero.
		if (reset)
			numVerts = 0;
	}
}
