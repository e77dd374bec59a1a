/*
 * Draws unit footprints as one shared dynamic mesh: callers Clear, add shapes, then Apply, which
 * uploads the buffers or hides the object when nothing was added. Each shape is a body rectangle
 * of the unit's line size plus a forward marker, built from a 2D position and facing at the
 * terrain height sampled at its centre. The two cached delegates match the callback Default.Init
 * takes, so a formation layout can feed shapes directly. Init creates the single instance and
 * Destroy clears it.
 */
using System;
using System.Collections.Generic;
using GOAP;
using UnityEngine;
using UnityEngine.Rendering;

public class UnitRectRenderer
{
	public Action<IUnitDataProvider, Vector2, Vector2> addDirectionalPentagon;
	public Action<IUnitDataProvider, Vector2, Vector2> addDirectionalRectangle;
	
	/// <summary>
	/// Fixed buffers: a pentagon uses 5 vertices and 9 indices, so 15 fit exactly; a rectangle uses
	/// 10 and 18, so 7 fit.
	/// </summary>
	private readonly Vector3[] vertices = new Vector3[75];
	private readonly Mesh mesh;
	private readonly int[] triangles = new int[135];
	private readonly GameObject renderObj;
	
	private int verticesCount;
	private int trianglesCount;

	public static UnitRectRenderer instance;

	private UnitRectRenderer()
	{
		LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
		mesh = new Mesh();
		mesh.MarkDynamic();
		var renderMaterial = new Material(Shader.Find("UltimateGenerals/UnderUnit"));
		renderMaterial.SetColor("_Color", Config.unitRectColor);
		renderObj = RenderObjectsPool.instance.RegRenderer(mesh, renderMaterial, "unitRect");
		mesh.Clear();
		// Cached once so passing them as callbacks creates no new delegate each time.
		addDirectionalPentagon = AddDirectionalPentagon;
		addDirectionalRectangle = AddDirectionalRectangle;
	}

	public static void Init()
	{
		instance = new UnitRectRenderer();
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(renderObj);
		instance = null;
	}

	/// <summary>
	/// One pentagon per placeholder; rect.forward is a 3D vector converted to 2D.
	/// </summary>
	public void RefreshMesh(List<FormationPlaceholder> rects)
	{
		Clear();
		var count = rects.Count;
		for (var i = 0; i < count; ++i)
		{
			var rect = rects[i];
			AddDirectionalPentagon(rect.position, rect.forward.ConvertPos(), rect.unit.CalcSize(EFormation.Line));
		}

		Apply();
	}

	/// <summary>
	/// Zeroing the used indices keeps every entry past trianglesCount at 0, so the full arrays that
	/// Apply uploads add only degenerate triangles.
	/// </summary>
	public void Clear()
	{
		verticesCount = 0;
		for (var i = 0; i < trianglesCount; i++)
		{
			triangles[i] = 0;
		}
		trianglesCount = 0;
	}

	public void AddDirectionalPentagon(IUnitDataProvider unit, Vector2 position, Vector2 forward)
	{
		AddDirectionalPentagon(position, forward, unit.CalcSize(EFormation.Line));
	}

	/// <summary>
	/// Vertices 0-3 are the body corners, front-left then clockwise; vertex 4 is a tip 15 ahead of
	/// the front edge. Triangles 0-1-3 and 1-2-3 fill the body, 0-1-4 the tip. halfRight turns
	/// forward clockwise, e.g. forward (0,1) gives (1,0); all sizes scale with forward's length.
	/// </summary>
	public void AddDirectionalPentagon(Vector2 position, Vector2 forward, Vector2 size)
	{
		triangles[trianglesCount++] = verticesCount;
		triangles[trianglesCount++] = verticesCount + 1;
		triangles[trianglesCount++] = verticesCount + 3;
		triangles[trianglesCount++] = verticesCount + 1;
		triangles[trianglesCount++] = verticesCount + 2;
		triangles[trianglesCount++] = verticesCount + 3;
		triangles[trianglesCount++] = verticesCount;
		triangles[trianglesCount++] = verticesCount + 1;
		triangles[trianglesCount++] = verticesCount + 4;

		var halfUp = forward * (size.y * 0.5f);
		var halfRight = new Vector2(forward.y, -forward.x) * (size.x * 0.5f);
		var height = TerrainController.instance.GetHeight(position.x, position.y);
		vertices[verticesCount++] = (position - halfRight + halfUp).ConvertPos(height);
		vertices[verticesCount++] = (position + halfRight + halfUp).ConvertPos(height);
		vertices[verticesCount++] = (position + halfRight - halfUp).ConvertPos(height);
		vertices[verticesCount++] = (position - halfRight - halfUp).ConvertPos(height);
		vertices[verticesCount++] = (position + halfUp + forward * 15).ConvertPos(height);
	}

	public void AddDirectionalRectangle(IUnitDataProvider unit, Vector2 position, Vector2 forward)
	{
		AddDirectionalRectangle(position, forward, unit.CalcSize(EFormation.Line));
	}
	
	/// <summary>
	/// After the body, adds a 20-deep chevron running from the front-left corner 50 ahead, through
	/// the front centre 70 ahead, to the front-right corner 50 ahead, with two triangles per side.
	/// </summary>
	public void AddDirectionalRectangle(Vector2 position, Vector2 forward, Vector2 size)
	{
		triangles[trianglesCount++] = verticesCount;
		triangles[trianglesCount++] = verticesCount + 1;
		triangles[trianglesCount++] = verticesCount + 3;
		triangles[trianglesCount++] = verticesCount + 1;
		triangles[trianglesCount++] = verticesCount + 2;
		triangles[trianglesCount++] = verticesCount + 3;
		triangles[trianglesCount++] = verticesCount + 4;
		triangles[trianglesCount++] = verticesCount + 5;
		triangles[trianglesCount++] = verticesCount + 6;
		triangles[trianglesCount++] = verticesCount + 5;
		triangles[trianglesCount++] = verticesCount + 7;
		triangles[trianglesCount++] = verticesCount + 6;
		triangles[trianglesCount++] = verticesCount + 6;
		triangles[trianglesCount++] = verticesCount + 7;
		triangles[trianglesCount++] = verticesCount + 8;
		triangles[trianglesCount++] = verticesCount + 7;
		triangles[trianglesCount++] = verticesCount + 9;
		triangles[trianglesCount++] = verticesCount + 8;
			
		var halfUp = forward * (size.y * 0.5f);
		var halfRight = new Vector2(forward.y, -forward.x) * (size.x * 0.5f);
		var height = TerrainController.instance.GetHeight(position.x, position.y);
		var downLeft = position - halfRight + halfUp;
		vertices[verticesCount++] = downLeft.ConvertPos(height);
		var downRight = position + halfRight + halfUp;
		vertices[verticesCount++] = downRight.ConvertPos(height);
		vertices[verticesCount++] = (position + halfRight - halfUp).ConvertPos(height);
		vertices[verticesCount++] = (position - halfRight - halfUp).ConvertPos(height);
		var top = downLeft + forward * 50;
		vertices[verticesCount++] = top.ConvertPos(height);
		vertices[verticesCount++] = (top + forward * 20).ConvertPos(height);
		var bottom = position + halfUp + forward * 70;
		vertices[verticesCount++] = bottom.ConvertPos(height);
		vertices[verticesCount++] = (bottom + forward * 20).ConvertPos(height);
		var top2 = downRight + forward * 50;
		vertices[verticesCount++] = top2.ConvertPos(height);
		vertices[verticesCount++] = (top2 + forward * 20).ConvertPos(height);
	}
	
	/// <summary>
	/// Uploads the whole fixed-size arrays rather than the used part; stale vertices stay
	/// unreferenced and spare indices are degenerate.
	/// </summary>
	public void Apply()
	{
		if (verticesCount > 0)
		{
			if (!renderObj.activeSelf)
			{
				renderObj.SetActive(true);
			}
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
		}
		else
		{
			Hide();
		}
	}

	public void Hide()
	{
		renderObj.SetActive(false);
	}
}
