/*
 * Collects quads in world space for line segments, outlined rectangles and tiled rectangle fills,
 * then draws them at once with Graphics.DrawMeshNow. Reserve sizes the arrays. DrawLine and
 * FillBounds append four vertices and six indices per quad. UpdateMesh uploads the arrays, and
 * Flush uploads only when the geometry is dirty and then draws with pass 0 of a material.
 * DrawBounds, DrawBoundsEx and FillBounds each call Reserve, so they discard anything appended
 * earlier.
 */
using System;
using UnityEngine;


public class TexturedLine {
	/// <summary>
	/// Set when geometry changes and cleared by UpdateMesh, so Flush does not upload again unless
	/// something was added.
	/// </summary>
	private bool isDirty;
	public readonly Mesh mesh;
	private Vector3[] verts;
	private Vector2[] uvs;
	private int[] indexes;
	private int vertsCount;
	private int indexesCount;

	public TexturedLine () {
		mesh = new Mesh ();
	}

	/// <summary>
	/// A non-positive size returns early and leaves the existing arrays and counts in place; the
	/// index array holds 1.5 entries per vertex.
	/// </summary>
	public void Reserve (int numVertsToReserv) {
		if (numVertsToReserv <= 0)
			return;
		vertsCount = 0;
		indexesCount = 0;
		verts    = new Vector3[numVertsToReserv];
		uvs      = new Vector2[numVertsToReserv];
		indexes  = new int[numVertsToReserv * 3 / 2];

		mesh.MarkDynamic();
		mesh.Clear();
		isDirty = false;
	}

	public void DrawLine (Vector3 p1, Vector3 p2, float width) {
		isDirty = true;
		// The dot product of this vector with the segment direction is dy squared, so for a level
		// segment it is perpendicular in the x/z plane. For example, p1=(0,0,0), p2=(10,0,0) and
		// width 4 give an offset of (0,0,-2). A zero-length segment gives a zero offset and a
		// degenerate quad.
		var normal = new Vector3(-(p1.z - p2.z), p1.y - p2.y, p1.x - p2.x);
		normal.Normalize();

		normal *= width * 0.5f;

		uvs  [vertsCount + 0] = new Vector2(0, 0);
		uvs  [vertsCount + 1] = new Vector2(0, 1);
		uvs  [vertsCount + 2] = new Vector2(1, 1);
		uvs  [vertsCount + 3] = new Vector2(1, 0);
		verts[vertsCount + 0] = p1 - normal;
		verts[vertsCount + 1] = p1 + normal;
		verts[vertsCount + 2] = p2 + normal;
		verts[vertsCount + 3] = p2 - normal;

		// Winding is (0,2,1),(0,3,2). No capacity check is made, so Reserve must have left room.
		indexes[indexesCount++] = vertsCount + 0;
		indexes[indexesCount++] = vertsCount + 2;
		indexes[indexesCount++] = vertsCount + 1;

		indexes[indexesCount++] = vertsCount + 0;
		indexes[indexesCount++] = vertsCount + 3;
		indexes[indexesCount++] = vertsCount + 2;

		vertsCount += 4;
	}

	/// <summary>
	/// Only the write positions rewind; UpdateMesh still uploads the whole arrays.
	/// </summary>
	public void Clear () {
		vertsCount = 0;
		indexesCount = 0;
		isDirty = true;
	}

	public void Flush (Material material, Matrix4x4 matrix) {
		if (isDirty)
			UpdateMesh ();
		
		// SetPass must precede DrawMeshNow, because DrawMeshNow renders immediately with whatever
		// pass is active.
		material.SetPass (0);
		Graphics.DrawMeshNow (mesh, matrix);
	}

	public void UpdateMesh () {
		isDirty = false;
		// Clearing first lets the new vertex array replace the old one without conflicting with
		// the previous triangle list. The whole arrays are uploaded, not just the counted part.
		mesh.Clear();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = indexes;
		mesh.RecalculateBounds ();
	}

	public void DrawBounds (Bounds b) {
		DrawBounds (b, Matrix4x4.identity);
	}

    public void DrawSectionalLine(Vector3 p0, Vector3 p1, int sectionsCount, float width, bool snap) {
		// Splits the segment into equal steps. For example, x from 0 to 60 in 3 sections gives
		// points at 0, 20, 40 and 60. Each point is either snapped with AdjustHeight or flattened
		// to y 10, so the line can follow the terrain. A section count of 0 draws nothing.
		var stepLine = (p1 - p0) / sectionsCount;

		Vector3 prev, p = p0;
		if (snap) {
			TerrainController.instance.AdjustHeight (ref p, 2);
        }
		else {
			p.y = 10;
		}
		for (int i = 0; i < sectionsCount; i++) {
			prev = p;
			p = prev + stepLine;
			if (snap) {
				TerrainController.instance.AdjustHeight (ref p, 2);
			}
			else {
				p.y = 10;
			}
			DrawLine (prev, p, width);
		}
	}

	public void DrawBounds(Bounds b, Matrix4x4 matrix, bool snap = true, float widthScale = 1) {
		var min = b.min;
		var max = b.max;

		// Unit world direction of the local z axis, used to extend the ends of the sides that run
		// along z.
		var normal = matrix.MultiplyVector (new Vector3 (0, 0, 1)).normalized * widthScale;

		var nw = matrix.MultiplyPoint (min);
		var ne = matrix.MultiplyPoint(new Vector3(min.x, 0, max.z));
		var se = matrix.MultiplyPoint(max);
		var sw = matrix.MultiplyPoint(new Vector3(max.x, 0, min.z));

		// Each side gets one section per started 20 units of ConvertPos distance; for example, 50
		// units gives 3 sections.
		var southWidth = Mathf.CeilToInt (Vector2.Distance (nw.ConvertPos (), sw.ConvertPos ())/20);
		var eastWidth = Mathf.CeilToInt (Vector2.Distance (nw.ConvertPos (), ne.ConvertPos ())/20);

		// Four sides of 4 vertices per section give (east + south) * 8 vertices.
		Reserve ((eastWidth + southWidth) * 8);

		// The sides running along z are 10 wide and extended by 7.5 at each end, half of the
		// 15-unit width of the other two sides, so they reach the outer edge of those sides at the
		// corners.
		DrawSectionalLine (nw - normal * 7.5f, ne + normal * 7.5f, eastWidth, 10 * widthScale, snap);
		DrawSectionalLine (ne, se, southWidth, 15 * widthScale, snap);
		DrawSectionalLine (se + normal * 7.5f, sw - normal * 7.5f, eastWidth, 10 * widthScale, snap);
		DrawSectionalLine (sw, nw, southWidth, 15 * widthScale, snap);
		UpdateMesh ();
	}

	public void DrawBoundsEx(Bounds b, Transform t, bool snap = true, float widthScale = 1) {
		var min = b.min;
		var max = b.max;

		var matrix = t.localToWorldMatrix;

		// Both factors are multiplied by 0.0, so w is zero and the corners are not inset.
		float wx = 0.0f*widthScale / t.localScale.x;
		float wz = 0.0f*widthScale / t.localScale.z;
		Vector3 w = new Vector3 (wx, 0, wz);

		// Extends the ends of the z-running sides by 0.4 of the distance DrawBounds uses.
		var normal = matrix.MultiplyVector (new Vector3 (0, 0, 1)).normalized * widthScale*0.4f;

		var nw = matrix.MultiplyPoint (min + w);
		var ne = matrix.MultiplyPoint(new Vector3(min.x+ wx, 0, max.z -wz));
		var se = matrix.MultiplyPoint(max - w);
		var sw = matrix.MultiplyPoint(new Vector3(max.x -wx, 0, min.z + wz));

		var southWidth = Mathf.CeilToInt (Vector2.Distance (nw.ConvertPos (), sw.ConvertPos ()) / 20);
		var eastWidth = Mathf.CeilToInt (Vector2.Distance (nw.ConvertPos (), ne.ConvertPos ()) / 20);

		Reserve ((eastWidth + southWidth) * 8);

		DrawSectionalLine (nw - normal * 7.5f, ne + normal * 7.5f, eastWidth, 10* widthScale, snap);
		DrawSectionalLine (ne, se, southWidth, 15 * widthScale, snap);
		DrawSectionalLine (se + normal * 7.5f, sw - normal * 7.5f, eastWidth, 10 * widthScale, snap);
		DrawSectionalLine (sw, nw, southWidth, 15 * widthScale, snap);

		UpdateMesh ();
	}

	public void FillBounds(Bounds b, Transform t, bool snap = true, float widthScale = 1) {
		var min = b.min;
		var max = b.max;

		var matrix = t.localToWorldMatrix;

		float wx = t.localScale.x;
		float wz = t.localScale.z;

		// Cells span at most 100 world units. For example, a local span of 250 at scale 2 gives
		// 500 / 100 = 5 steps of 50 local units.
		int xSteps = Mathf.CeilToInt((max.x - min.x) * wx / 100);
		int zSteps = Mathf.CeilToInt((max.z - min.z) * wz / 100);

		float stepXRatio = (max.x - min.x) / xSteps;
		float stepZRatio = (max.z - min.z) / zSteps;

		Reserve(zSteps * xSteps * 8);

		isDirty = true;
		for (int z = 0; z < zSteps; z++) {
			for(int x = 0; x < xSteps; x++) {
				var nw = matrix.MultiplyPoint(min + new Vector3(stepXRatio * x, 0, stepZRatio * z));
				var ne = matrix.MultiplyPoint(min + new Vector3(stepXRatio * x, 0, stepZRatio * (z+1)));
				var se = matrix.MultiplyPoint(min + new Vector3(stepXRatio * (x + 1), 0, stepZRatio * (z + 1)));
				var sw = matrix.MultiplyPoint(min + new Vector3(stepXRatio * (x + 1), 0, stepZRatio * z));

				if (snap) {
					TerrainController.instance.AdjustHeight (ref nw, 2);
					TerrainController.instance.AdjustHeight (ref ne, 2);
					TerrainController.instance.AdjustHeight (ref se, 2);
					TerrainController.instance.AdjustHeight (ref sw, 2);
				}

				// UVs come from the world position, so the texture repeats every 1000 * widthScale
				// world units regardless of cell size.
				uvs[vertsCount] = nw.ConvertPos() / (1000 * widthScale);
				uvs[vertsCount + 1] = ne.ConvertPos() / (1000 * widthScale);
				uvs[vertsCount + 2] = se.ConvertPos() / (1000 * widthScale);
				uvs[vertsCount + 3] = sw.ConvertPos() / (1000 * widthScale);
				verts[vertsCount] = nw;
				verts[vertsCount + 1] = ne;
				verts[vertsCount + 2] = se;
				verts[vertsCount + 3] = sw;

				indexes[indexesCount++] = vertsCount + 0;
				indexes[indexesCount++] = vertsCount + 2;
				indexes[indexesCount++] = vertsCount + 1;

				indexes[indexesCount++] = vertsCount + 0;
				indexes[indexesCount++] = vertsCount + 3;
				indexes[indexesCount++] = vertsCount + 2;

				vertsCount += 4;
			}
		}	
		UpdateMesh();
	}
}
