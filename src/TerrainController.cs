/*
 * Builds one grid of terrain cells that covers every terrain patch in the scene, holding each
 * cell's height, area bits and terrain type, and answers height, walkability and bounds queries
 * against it. The constructor runs once through Init. It loads each patch's cells from its binary
 * asset, or samples heights by raycast, then derives the world and game-field rectangles and
 * creates four NavMesh carving obstacles and a parent for border links. SetLevel later replaces
 * the game field from level settings, moves the obstacles, places pooled off-mesh links across the
 * border and raises OnGameFieldChanged. All queries share zeroOffset, CELL_SIZE and cells, so they
 * need the constructor to have run first.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using GOAP;

public class TerrainController
{
	/// <summary>
	/// Cells along each side of one patch.
	/// </summary>
	public const int AREA_RESOLUTION = 256;
	/// <summary>
	/// World size of one patch; the constructor overwrites it with 1000 times the LOS object's x
	/// scale.
	/// </summary>
	public static float PATCH_SIZE = 1000f;
	/// <summary>
	/// Set in the constructor as PATCH_SIZE / AREA_RESOLUTION, e.g. 1000 / 256 = 3.90625 when the
	/// LOS scale is 1.
	/// </summary>
	public static float CELL_SIZE;

	public static TerrainController instance;

	/// <summary>
	/// Lowest and highest raw cell heights (before scaleY), found once after loading and used by
	/// NormilizeHeight.
	/// </summary>
	private readonly float minAltitude;
	private readonly float maxAltitude;

	/// <summary>
	/// World XZ of the outer corner of cell [0,0]; grid coordinates in the queries are (world -
	/// zeroOffset) / CELL_SIZE.
	/// </summary>
	public Vector2 zeroOffset;
	private Vector2 minWorldPos;
	private Vector2 maxWorldPos;

	/// <summary>
	/// Game-field rectangle in world XZ; the constructor places it one patch inside the world
	/// bounds and SetLevel replaces it.
	/// </summary>
	public Vector2 minGameFieldPos;
	public Vector2 maxGameFieldPos;

	/// <summary>
	/// Indexed [x, z]: the first index follows world x and the second world z in every height and
	/// walkability query.
	/// </summary>
	public readonly CellData[,] cells;
	public readonly int xSize;
	public readonly int ySize;


	public float scaleX;
	public float scaleY;

	public MouseCursor[] terrainCursors;

	private NavMeshObstacle leftObstacle;
	private NavMeshObstacle rightObstacle;
	private NavMeshObstacle topObstacle;
	private NavMeshObstacle bottomObstacle;

	/// <summary>
	/// Number of pooled links used by the current SetLevel pass; links at or past this index are
	/// deactivated.
	/// </summary>
	private int activeLinksCount;
	private List<OffMeshLink> borderLinks = new List<OffMeshLink>();
	private Transform borderLinkParent;

	/// <summary>
	/// Game-field corners, written only by SetLevel and used by ClampLine, so they stay zero until
	/// the first SetLevel.
	/// </summary>
	private Vector2 topLeft;
	private Vector2 topRight;
	private Vector2 bottomLeft;
	private Vector2 bottomRight;

	private TerrainController()
	{
		LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

		// One cursor per terrain value 0..11, each loaded by the name of its ETerrain value.
		terrainCursors = new MouseCursor[12];

		for(int index = terrainCursors.Length - 1; 0 <= index; --index)
			terrainCursors[index] = Resources.Load<MouseCursor>("MouseCursors/Terrain/" + (ETerrain)(byte)index);

		// An LOS object must exist in the scene; its x scale sets the patch and cell size.
		LOS los = UnityEngine.Object.FindObjectOfType<LOS>();
		float losScale = los.transform.localScale.x;
		PATCH_SIZE = 1000f * losScale;

		CELL_SIZE = PATCH_SIZE/AREA_RESOLUTION;

		// At least one patch is required; the vertical scale of every height query comes from the
		// first patch's parent.
		TerrainPatch[] terrainPatches = UnityEngine.Object.FindObjectsOfType<TerrainPatch>();
		scaleX = terrainPatches[0].transform.parent.localScale.x;
		scaleY = terrainPatches[0].transform.parent.localScale.y;

		int patchCount = terrainPatches.Length;
		
		int minTerrainBoundsX = int.MaxValue;
		int maxTerrainBoundsX = int.MinValue;
		int minTerrainBoundsY = int.MaxValue;
		int maxTerrainBoundsY = int.MinValue;

        // Each patch is initialised before its X and Y grid coordinates are read, and the min/max
        // of those coordinates give the patch grid extent.
        for (int i = 0; i < patchCount; i++)
		{
			TerrainPatch patch = terrainPatches[i];
			patch.Init();

			minTerrainBoundsX = Mathf.Min(minTerrainBoundsX, patch.X);
			maxTerrainBoundsX = Mathf.Max(maxTerrainBoundsX, patch.X);
			minTerrainBoundsY = Mathf.Min(minTerrainBoundsY, patch.Y);
			maxTerrainBoundsY = Mathf.Max(maxTerrainBoundsY, patch.Y);
		}

		// E.g. patches with X from -1 to 1 give (1 - (-1) + 1) * 256 = 768 cells across.
		xSize = (maxTerrainBoundsX - minTerrainBoundsX + 1) * AREA_RESOLUTION;
		ySize = (maxTerrainBoundsY - minTerrainBoundsY + 1) * AREA_RESOLUTION;
		cells = new CellData[xSize, ySize];

		minWorldPos = new Vector2(float.MaxValue, float.MaxValue);
		maxWorldPos = new Vector2(float.MinValue, float.MinValue);

		// Patch positions are treated as centers, so half a patch is subtracted to reach the outer
		// corner.
		for (int i = 0; i < patchCount; i++)
		{
			var pos = terrainPatches[i].transform.position;
			minWorldPos.x = Mathf.Min(minWorldPos.x, pos.x);
			minWorldPos.y = Mathf.Min(minWorldPos.y, pos.z);
		}
		minWorldPos.x -= PATCH_SIZE * 0.5f;
		minWorldPos.y -= PATCH_SIZE * 0.5f;
		zeroOffset = minWorldPos;
		// E.g. with losScale 1, three patches centered from 0 to 2000 give minWorldPos.x = -500
		// and maxWorldPos.x = -500 + 3 * 1000 = 2500.
		maxWorldPos = minWorldPos + new Vector2((maxTerrainBoundsX - minTerrainBoundsX + 1f), (maxTerrainBoundsY - minTerrainBoundsY + 1f)) * PATCH_SIZE;
		// With the example above the default game field spans 500 to 1500, one patch in from each
		// world edge.
		minGameFieldPos = minWorldPos + new Vector2(PATCH_SIZE, PATCH_SIZE);
		maxGameFieldPos = maxWorldPos - new Vector2(PATCH_SIZE, PATCH_SIZE);

		for (int i = 0; i < patchCount; i++)
		{
			TerrainPatch patch = terrainPatches[i];
			// xOffset grows with patch.X, while yOffset counts down from the highest patch.Y, so
			// the patch with the largest Y fills the lowest second-index rows.
			int xOffset = (patch.X - minTerrainBoundsX) * AREA_RESOLUTION;
			int yOffset = (maxTerrainBoundsY - patch.Y) * AREA_RESOLUTION;

			// With no data asset, heights come from a raycast at each cell center and area is
			// int.MaxValue, so every nonzero area mask passes IsWalkable there. The loop variable
			// y drives world x and the first index, and x drives world z and the second, so index
			// and position stay matched.
			if(patch.dataAsset == null)
			{
				Vector3 start = patch.transform.position + new Vector3(-500f, 0f, -500f) * losScale;
				Vector3 pos = start;
				float patchSize = 1000f * losScale;
				float cellSize  = patchSize / AREA_RESOLUTION;

				for (int y = 0; y < AREA_RESOLUTION; y++)
				{
					pos.x = start.x + (y + 0.5f) * cellSize;
					for (int x = 0; x < AREA_RESOLUTION; x++)
					{
						pos.z = start.z + (x + 0.5f) * cellSize;
						RaycastUtil.AdjustHeight(ref pos);

						cells[xOffset+y, yOffset+x] = new CellData {area = int.MaxValue, height = pos.y};
					}
				}
				continue;
			}

                // Asset records are read in order with the first index varying fastest, 256 per
                // row for 256 rows; each record's layout belongs to CellData.Load.
                byte[] bytes = patch.dataAsset.bytes;
                MemoryStream inStream = new MemoryStream(bytes);
                BinaryReader br = new BinaryReader(inStream);

				for (int y = 0; y < AREA_RESOLUTION; y++)
				{

					for (int x = 0; x < AREA_RESOLUTION; x++)
					{
						cells[xOffset + x, yOffset + y].Load(br);
					}
				}
			}

		// Scans every cell once, so both altitudes come from all patches together.
		minAltitude = float.MaxValue;
		maxAltitude = float.MinValue;
		for(int i=0; i<xSize; ++i) {
			for(int j=0; j<ySize; ++j) {
				float currH = cells[i, j].height;
				if(currH < minAltitude) minAltitude = currH;
				if(currH > maxAltitude) maxAltitude = currH;
			}
		}


		Transform navMeshObj = new GameObject("NavMesh").transform;
		navMeshObj.parent = los.transform;

		// Each border obstacle carves the NavMesh even while moving, with a zero move threshold,
		// so SetLevel's repositioning takes effect at once; their sizes stay unset until SetLevel.
		GameObject borderObj = new GameObject("Left border");
		borderObj.transform.parent = navMeshObj;
		leftObstacle = borderObj.AddComponent<NavMeshObstacle>();
		leftObstacle.carving = true;
		leftObstacle.shape = NavMeshObstacleShape.Box;
		leftObstacle.carveOnlyStationary = false;
		leftObstacle.carvingMoveThreshold = 0;

		borderObj = new GameObject("Right border");
		borderObj.transform.parent = navMeshObj;
		rightObstacle = borderObj.AddComponent<NavMeshObstacle>();
		rightObstacle.carving = true;
		rightObstacle.shape = NavMeshObstacleShape.Box;
		rightObstacle.carveOnlyStationary = false;
		rightObstacle.carvingMoveThreshold = 0;

		borderObj = new GameObject("Top border");
		borderObj.transform.parent = navMeshObj;
		topObstacle = borderObj.AddComponent<NavMeshObstacle>();
		topObstacle.carving = true;
		topObstacle.shape = NavMeshObstacleShape.Box;
		topObstacle.carveOnlyStationary = false;
		topObstacle.carvingMoveThreshold = 0;

		borderObj = new GameObject("Bottom border");
		borderObj.transform.parent = navMeshObj;
		bottomObstacle = borderObj.AddComponent<NavMeshObstacle>();
		bottomObstacle.carving = true;
		bottomObstacle.shape = NavMeshObstacleShape.Box;
		bottomObstacle.carveOnlyStationary = false;
		bottomObstacle.carvingMoveThreshold = 0;

		borderLinkParent = new GameObject("BorderLinks").transform;
		borderLinkParent.parent = navMeshObj;

	}

	public static void Init()
	{
		// A second Init throws until Destroy has cleared the static reference.
		if (instance != null)
			throw new Exception("Duplicate call");
		instance = new TerrainController();
	}

	public void Destroy()
	{
		// Only the static reference is cleared; this lets Init run again.
		instance = null;
	}

	public void SetLevel(LevelSettings ls)
	{
		// Replaces the game field; every obstacle, link and corner below is derived from these two
		// points.
		minGameFieldPos = ls.gameBounds.min.ConvertPos();
		maxGameFieldPos = ls.gameBounds.max.ConvertPos();

		// Each wall is 0.1 thick and sits just outside its edge; the long sides are extended by
		// the thickness at both ends so the corners close, e.g. a 1000-deep field gives left and
		// right walls 1000.2 long.
		float boundsThickness = 0.1f;
		leftObstacle.center = new Vector3((minGameFieldPos.x - boundsThickness * 0.5f), 0, ((maxGameFieldPos.y + minGameFieldPos.y) / 2));
		leftObstacle.size = new Vector3(boundsThickness, 1, maxGameFieldPos.y - minGameFieldPos.y + (boundsThickness * 2));

		rightObstacle.center = new Vector3((maxGameFieldPos.x + boundsThickness * 0.5f), 0, leftObstacle.center.z);
		rightObstacle.size = leftObstacle.size;

		topObstacle.center = new Vector3(((minGameFieldPos.x + maxGameFieldPos.x) / 2), 0, (maxGameFieldPos.y + boundsThickness * 0.5f));
		topObstacle.size = new Vector3(maxGameFieldPos.x - minGameFieldPos.x + (boundsThickness * 2), 1, boundsThickness);

		bottomObstacle.center = new Vector3(topObstacle.center.x, 0, (minGameFieldPos.y - boundsThickness * 0.5f));
		bottomObstacle.size = topObstacle.size;

		activeLinksCount = 0;

		// Links reach 0.2 from the edge on each side, past the 0.1 wall, so both ends lie on
		// uncarved NavMesh.
		boundsThickness += 0.1f;

		// A link is tried every 5 units along the bottom and top edges; AddLink skips spots whose
		// ends are not walkable, so fewer links than steps may be placed.
		for(float i = minGameFieldPos.x; i <= maxGameFieldPos.x; i+=5) {
			Vector3 inPos = new Vector3(i, 0f, minGameFieldPos.y+boundsThickness);
			Vector3 outPos = new Vector3(i, 0f, minGameFieldPos.y-boundsThickness);
			AddLink(inPos, outPos);

			inPos.z = maxGameFieldPos.y-boundsThickness;
			outPos.z = maxGameFieldPos.y+boundsThickness;
			AddLink(inPos, outPos);
		}

		// The same every 5 units along the right and left edges.
		for(float i = minGameFieldPos.y; i <= maxGameFieldPos.y; i+=5) {
			Vector3 inPos = new Vector3(maxGameFieldPos.x-boundsThickness, 0f, i);
			Vector3 outPos = new Vector3(maxGameFieldPos.x+boundsThickness, 0f, i);
			AddLink(inPos, outPos);

			inPos.x = minGameFieldPos.x+boundsThickness;
			outPos.x = minGameFieldPos.x-boundsThickness;
			AddLink(inPos, outPos);
		}

		// Links left over from an earlier, larger pass are switched off instead of destroyed.
		for(int i=borderLinks.Count-1; i>=activeLinksCount; --i) {
			borderLinks[i].activated = false;
		}

		topLeft = new Vector2(minGameFieldPos.x, maxGameFieldPos.y);
		topRight = maxGameFieldPos;
		bottomLeft = minGameFieldPos;
		bottomRight = new Vector2(maxGameFieldPos.x, minGameFieldPos.y);

		// Raised last, once the field, obstacles, links and corners are all updated.
		if(OnGameFieldChanged != null)
			OnGameFieldChanged();
	}

	public event Action OnGameFieldChanged;

	private void AddLink(Vector3 inPos, Vector3 outPos) {
		// Both ends must lie on a cell whose area has any bit set, since the default mask is -1.
		if (!IsWalkable(inPos) || !IsWalkable(outPos)) return;

		OffMeshLink link;
		// Reuses the pooled link at activeLinksCount, or else creates a bidirectional link with
		// its own Start and End child transforms and adds it to the pool.
		if (activeLinksCount < borderLinks.Count) {
			link = borderLinks[activeLinksCount];
		} else {
			GameObject obj = new GameObject("BorderLink");
			Transform objTrans = obj.transform;
			objTrans.parent = borderLinkParent;
			link = obj.AddComponent<OffMeshLink>();
			link.autoUpdatePositions = false;
			link.biDirectional = true;
			obj = new GameObject("Start");
			obj.transform.parent = objTrans;
			link.startTransform = obj.transform;
			obj = new GameObject("End");
			obj.transform.parent = objTrans;
			link.endTransform = obj.transform;
			link.area = NavMeshArea.BorderIndex;
			borderLinks.Add(link);
		}

		activeLinksCount++;

		// Start sits outside the field and end inside; UpdatePositions is needed because
		// autoUpdatePositions is off.
		link.startTransform.position = outPos;
		link.endTransform.position = inPos;
		link.UpdatePositions();
		link.activated = true;
	}

	/// <summary>
	/// Bilinear interpolation of the four cells around pos, written into pos.y. The base index is
	/// clamped so base + 1 stays in the array, and the fractions are still in [0,1), so off-grid
	/// points take values from the edge cells. E.g. gridX 10.25 gives 0.75 * h[10] + 0.25 * h[11].
	/// yOffset is added before scaling by scaleY.
	/// </summary>
	public void AdjustHeight(ref Vector3 pos, float yOffset = 0)
	{
		//first we find the 4 ground tiles
		float gridX = (pos.x - zeroOffset.x) / CELL_SIZE;
		float gridZ = (pos.z - zeroOffset.y) / CELL_SIZE;
		int baseX = Mathf.FloorToInt(gridX);
		int baseZ = Mathf.FloorToInt(gridZ);
		float deltaX = gridX - baseX;
		float deltaZ = gridZ - baseZ;
		float invDeltaX = 1 - deltaX;
		float invDeltaZ = 1 - deltaZ;

		if(baseX < 0)
		{
			baseX = 0;
		}else if(baseX > xSize-2){
			baseX = xSize-2;
		}

		if(baseZ < 0)
		{
			baseZ = 0;
		}else if(baseZ > ySize-2){
			baseZ = ySize-2;
		}

		pos.y = ((((cells[baseX, baseZ].height * invDeltaX + (cells[baseX + 1, baseZ].height * deltaX)) * (invDeltaZ)) +
			((cells[baseX, baseZ + 1].height * invDeltaX + (cells[baseX + 1, baseZ + 1].height * deltaX)) * (deltaZ))) + yOffset) * scaleY;
	}

	public float GetHeight(float posX, float posY)
	{
		//first we find the 4 ground tiles
		float gridX = (posX - zeroOffset.x) / CELL_SIZE;
		float gridZ = (posY - zeroOffset.y) / CELL_SIZE;
		// Truncation rounds toward zero instead of down, so for a negative grid coordinate such as
		// -0.5 the base clamps to 0 with a fraction of -0.5, and the blend uses weights 1.5 and
		// -0.5.
		int baseX = (int)gridX;
		int baseZ = (int)gridZ;
		float deltaX = gridX-baseX;
		float deltaZ = gridZ-baseZ;
		float invDeltaX = 1-deltaX;
		float invDeltaZ = 1-deltaZ;

		if(baseX < 0)
		{
			baseX = 0;
		}else if(baseX > xSize-2){
			baseX = xSize-2;
		}

		if(baseZ < 0)
		{
			baseZ = 0;
		}else if(baseZ > ySize-2){
			baseZ = ySize-2;
		}

		return ((((cells[baseX, baseZ].height*invDeltaX + (cells[baseX+1, baseZ].height*deltaX)) * (invDeltaZ)) +
			((cells[baseX, baseZ+1].height*invDeltaX + (cells[baseX+1, baseZ+1].height*deltaX))*(deltaZ)))) * scaleY;
	}

	public float GetNormalizedHeight(float posX, float posY)
	{
		float height = GetHeight(posX, posY);
		return NormilizeHeight(height);
	}

	/// <summary>
	/// Maps minAltitude to 0 and maxAltitude to 1 linearly.
	/// </summary>
	public float NormilizeHeight(float height)
	{
		return (height - minAltitude) / (maxAltitude - minAltitude);
	}

	public bool IsWalkable(Vector3 pos, int area = -1)
	{
		return IsWalkable(pos.x, pos.z, area);
	}

	public bool IsWalkable(Vector2 pos, int area = -1)
	{
		return IsWalkable(pos.x, pos.y, area);
	}

	/// <summary>
	/// Uses the cell containing the point; any point off the grid is not walkable. The result is
	/// true when the cell's area shares any bit with the mask, and -1 matches any nonzero area.
	/// </summary>
	public bool IsWalkable(float x, float z, int area = -1)
	{
		//chunck of code copy pasted from AdjustHeight - slightly different due to lack of yOffset
		int baseX = Mathf.FloorToInt((x - zeroOffset.x)/CELL_SIZE);
		int baseZ = Mathf.FloorToInt((z - zeroOffset.y) / CELL_SIZE);
		if (baseX < 0 || baseX >= xSize)
			return false;
		if (baseZ < 0 || baseZ >= ySize)
			return false;
		return (cells[baseX, baseZ].area & area) != 0;
	}


	/// <summary>
	/// Inclusive on all sides; Vector3 z is compared with the rectangle's second coordinate.
	/// </summary>
	public bool InWorldBounds(Vector3 pos)
	{
		return pos.x >= minWorldPos.x && pos.x <= maxWorldPos.x && pos.z >= minWorldPos.y && pos.z <= maxWorldPos.y;
	}

	public bool InGameFieldBounds(Vector3 pos)
	{
		return pos.x >= minGameFieldPos.x && pos.x <= maxGameFieldPos.x && pos.z >= minGameFieldPos.y && pos.z <= maxGameFieldPos.y;
	}

	/// <summary>
	/// extraBorder shrinks the field on every side, e.g. 10 narrows x 500..1500 to 510..1490.
	/// </summary>
	public bool InGameFieldBounds(Vector3 pos, float extraBorder)
	{
		return pos.x >= minGameFieldPos.x + extraBorder && pos.x <= maxGameFieldPos.x - extraBorder && 
			pos.z >= minGameFieldPos.y + extraBorder && pos.z <= maxGameFieldPos.y - extraBorder;
	}

	public bool InGameFieldBounds(Vector2 pos)
	{
		return pos.x >= minGameFieldPos.x && pos.x <= maxGameFieldPos.x && pos.y >= minGameFieldPos.y && pos.y <= maxGameFieldPos.y;
	}

	public bool InGameFieldBounds(Vector2 pos, float extraBorder)
	{
		return pos.x >= minGameFieldPos.x + extraBorder && pos.x <= maxGameFieldPos.x - extraBorder && 
			pos.y >= minGameFieldPos.y + extraBorder && pos.y <= maxGameFieldPos.y - extraBorder;
	}

	/// <summary>
	/// Moves a point to at least 250 beyond the nearest game-field edge, clips it to 5 inside the
	/// world bounds, and if the model cannot walk there, searches along that edge. E.g. with a
	/// field of 500..1500 on both axes, the point (520, 1000) is 20 from the left, so x becomes
	/// 250.
	/// </summary>
	public void CorrectRetreatPoint(ref Vector3 point, UnitModel model)
	{
		const float border = 5f, outside = 250f;
		RectTransform.Edge edge;
		float distToLeft = Mathf.Abs(minGameFieldPos.x - point.x);
		float distToRight = Mathf.Abs(point.x - maxGameFieldPos.x);
		float distToTop = Mathf.Abs(point.z - maxGameFieldPos.y);
		float distToBottom = Mathf.Abs(minGameFieldPos.y - point.z);

		// Picks the smallest of the four distances; a tie on a comparison falls to the later
		// branch, usually Top.
		if (distToLeft < distToRight)
		{
			if(distToLeft < distToBottom)
			{
				if(distToLeft < distToTop)
					edge = RectTransform.Edge.Left;
                else
					edge = RectTransform.Edge.Top;
            }
            else if(distToBottom < distToTop)
				edge = RectTransform.Edge.Bottom;
			else
				edge = RectTransform.Edge.Top;
        }else if(distToRight < distToBottom)
		{
			if(distToRight < distToTop)
				edge = RectTransform.Edge.Right;
			else
				edge = RectTransform.Edge.Top;
		}else if(distToBottom < distToTop)
            edge = RectTransform.Edge.Bottom;
		else
			edge = RectTransform.Edge.Top;

		switch (edge)
		{
			case RectTransform.Edge.Left:
				if (point.x > minGameFieldPos.x - outside)
					point.x = minGameFieldPos.x - outside;
				break;
			case RectTransform.Edge.Right:
				if (point.x < maxGameFieldPos.x + outside)
					point.x = maxGameFieldPos.x + outside;
				break;
			case RectTransform.Edge.Top:
				if (point.z < maxGameFieldPos.y + outside)
					point.z = maxGameFieldPos.y + outside;
				break;
			case RectTransform.Edge.Bottom:
				if (point.z > minGameFieldPos.y - outside)
					point.z = minGameFieldPos.y - outside;
				break;
			default:
				throw new Exception("Unknown edge");
		}

		ClipWithWorldBounds(ref point, border);

		if (model.IsWalkable(point))
			return;

		// Steps one cell at a time along the edge, trying +i before -i and staying within the
		// field's extent, and returns at the first walkable spot.
		Vector3 pos = point;
		switch (edge)
		{
			case RectTransform.Edge.Top:
            case RectTransform.Edge.Bottom:

				int count = Mathf.FloorToInt((maxGameFieldPos.x - minGameFieldPos.x) / CELL_SIZE);
				for(int i=1; i<count; ++i) {
					point.x = pos.x + i * CELL_SIZE;
					if(point.x <= maxGameFieldPos.x && model.IsWalkable(point))
						return;
					point.x = pos.x - i * CELL_SIZE;
					if(point.x >= minGameFieldPos.x && model.IsWalkable(point))
						return;
                }
                break;
			case RectTransform.Edge.Left:
            case RectTransform.Edge.Right:

				count = Mathf.FloorToInt((maxGameFieldPos.y - minGameFieldPos.y) / CELL_SIZE);
				for(int i=1; i<count; ++i) {
					point.z = pos.z + i * CELL_SIZE;
					if(point.z <= maxGameFieldPos.y && model.IsWalkable(point))
						return;
					point.z = pos.z - i * CELL_SIZE;
					if(point.z >= minGameFieldPos.y && model.IsWalkable(point))
						return;
				}
                break;
			default:
				throw new Exception("Unknown edge");
		}

		// Reached only when no walkable spot exists along the whole edge.
		throw new Exception("Can't find retreat point. Edge: " + edge);
    }

	public void ClipWithWorldBounds(ref Vector2 pos) {
		if (pos.x < minWorldPos.x)
			pos.x = minWorldPos.x;
		else if (pos.x > maxWorldPos.x)
			pos.x = maxWorldPos.x;

		if (pos.y < minWorldPos.y)
            pos.y = minWorldPos.y;
		else if (pos.y > maxWorldPos.y)
            pos.y = maxWorldPos.y;

    }

	/// <summary>
	/// border keeps the point that far inside the world rectangle on each axis.
	/// </summary>
	public void ClipWithWorldBounds(ref Vector3 pos, float border) {
		if (pos.x < minWorldPos.x + border)
            pos.x = minWorldPos.x + border;
		else if (pos.x > maxWorldPos.x - border)
            pos.x = maxWorldPos.x - border;

		if (pos.z < minWorldPos.y + border)
            pos.z = minWorldPos.y + border;
		else if (pos.z > maxWorldPos.y - border)
            pos.z = maxWorldPos.y - border;
    }

    public void ClipWithGameFieldBounds(ref Vector2 pos) {
        if (pos.x < minGameFieldPos.x)
            pos.x = minGameFieldPos.x;
        else if (pos.x > maxGameFieldPos.x)
            pos.x = maxGameFieldPos.x;

        if (pos.y < minGameFieldPos.y)
            pos.y = minGameFieldPos.y;
        else if (pos.y > maxGameFieldPos.y)
            pos.y = maxGameFieldPos.y;

    }

    public void ClipWithGameFieldBounds(ref Vector3 pos) {
        if (pos.x < minGameFieldPos.x)
            pos.x = minGameFieldPos.x;
        else if (pos.x > maxGameFieldPos.x)
            pos.x = maxGameFieldPos.x;

        if (pos.z < minGameFieldPos.y)
            pos.z = minGameFieldPos.y;
        else if (pos.z > maxGameFieldPos.y)
            pos.z = maxGameFieldPos.y;
    }

    /// <summary>
    /// Terrain types come at half resolution: cell (j, i) reads index (i/2) * (xSize/2) + (j/2).
    /// E.g. with xSize 768, cell (5, 3) reads 1 * 384 + 2 = 386. Outer border cells and indices
    /// past the array are left unchanged.
    /// </summary>
    public void AdjustHeightMap(byte[] terrainData)
	{
        for (int i = 1; i < ySize-1; i++)
		{
			for (int j = 1; j < xSize-1; j++)
			{
				int terrainDataIndex = (i/2) * (xSize/2) + (j/2);
				if(terrainDataIndex >= terrainData.Length)
					continue;
                byte terrainType = terrainData[terrainDataIndex];
				cells[j, i].terrainType = (ETerrain)terrainType;
			}
        }

	}

	/// <summary>
	/// Draws a ground sprite 20 units above the terrain for each inner cell that is water or
	/// wheatfield. Positions start from TerrainModifiersManager's bounds, not from zeroOffset.
	/// </summary>
	public void DebugCells()
	{
		var billboard = UnitView.GroundBillboardParams(CELL_SIZE, CELL_SIZE);
		Material imposterMat = new Material(MonoBehaviourSingleton<TerrainModifiersManager>.instance.debugLOSTint);
		imposterMat.color = Color.white;
		Material matRed = imposterMat;
        int keyRed = RenderManager<TexturedDots>.instance.GetKeyForMaterial(matRed,  16000, "DEBUG_CELLS");
		var minX = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinX;
        var minY = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinY;

        for (int i = 1; i < ySize-1; ++i) {
			for (int j = 1; j < xSize-1; ++j) {

                if (cells[j, i].terrainType != ETerrain.Water && cells[j, i].terrainType != ETerrain.Wheatfield)
                    continue;

                var posX = j * CELL_SIZE + minX;
				var posZ = i * CELL_SIZE + minY;

				var sprite = RenderManager<TexturedDots>.instance.AllocateRender(keyRed, 1);
                var pos = new Vector3(posX, 0f, posZ);
                AdjustHeight(ref pos, 20f);
                sprite.AddDot(ref pos, billboard, 1);
			}
		}
	}

	public Bounds WorldBounds
	{
		get
		{
			Bounds bounds = new Bounds();
			// Vertical extent is a fixed ±1000 around the world rectangle.
			bounds.SetMinMax(new Vector3(minWorldPos.x, -1000f, minWorldPos.y), new Vector3(maxWorldPos.x, 1000f, maxWorldPos.y));
            return bounds;
		}
	}

	public Bounds GameFieldBounds
	{
		get
		{
			Bounds bounds = new Bounds();
			bounds.SetMinMax(new Vector3(minGameFieldPos.x, -1000f, minGameFieldPos.y), new Vector3(maxGameFieldPos.x, 1000f, maxGameFieldPos.y));
			return bounds;
		}
	}

	public bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
	{
		// Works on the ground plane, with both heights set to 0.
		sourcePosition.y = targetPosition.y = 0;
		// An unwalkable source gives a hit at the source with distance 0.
		if (!NavMeshUtil.IsWalkable(sourcePosition))
        {
			hit = new NavMeshHit {distance = 0, hit = true, mask = 0, normal = Vector3.zero, position = sourcePosition};
			return true;
        }


		if (NavMeshUtil.IsWalkable(targetPosition)) return NavMesh.Raycast(sourcePosition, targetPosition, out hit, areaMask);

		Vector3 dir = targetPosition - sourcePosition;
		float dist = dir.magnitude;
		if(dist <= 0)
        {
            hit = new NavMeshHit { distance = 0, hit = true, mask = 0, normal = Vector3.zero, position = sourcePosition };
            return false;
        }

		// An unwalkable target is walked back toward the source in equal steps of at most one
		// cell, e.g. distance 10 with cells of 3.9 gives 3 steps.
		int steps = Mathf.CeilToInt(dist / CELL_SIZE);
		Vector3 step = dir / steps;

		for(int i = 1; i < steps; ++i)
        {
			targetPosition -= step;
			if(NavMeshUtil.IsWalkable(targetPosition))
            {
				// At the first walkable point a NavMesh ray to it decides: a blocked ray returns
				// its own hit, and a clear ray falls through.
				if(NavMesh.Raycast(sourcePosition, targetPosition, out hit, areaMask))
					return true;

				break;
			}
        }

		// The reported hit is one step nearer the source than the walkable point found; if none
		// was found, this lands on the source with distance 0.
		targetPosition -= step;
        hit = new NavMeshHit { distance = Vector3.Distance(targetPosition, sourcePosition), hit = true, mask = 0, normal = Vector3.zero, position = targetPosition};
        return true;
	}

	/// <summary>
	/// A destination outside the field is replaced by its crossing with the left, right, top or
	/// bottom edge, tested in that order; otherwise dst is returned unchanged.
	/// </summary>
	public Vector2 ClampLine(Vector2 src, Vector2 dst)
	{
		if (!InGameFieldBounds(dst))
		{
			Vector2 intPoint;
			if (MathHelper.LineSegementsIntersect(topLeft, bottomLeft, src, dst, out intPoint))
				return intPoint;
			if (MathHelper.LineSegementsIntersect(topRight, bottomRight, src, dst, out intPoint))
				return intPoint;
			if (MathHelper.LineSegementsIntersect(topLeft, topRight, src, dst, out intPoint))
				return intPoint;
			if (MathHelper.LineSegementsIntersect(bottomLeft, bottomRight, src, dst, out intPoint))
				return intPoint;
		}

		return dst;
	}
}
