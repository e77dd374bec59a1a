/*
 * Loads precomputed line-of-sight tables from a binary asset and expands them into per-cell lists
 * of visible cell indexes. Load reads the header, the terrain height offsets and one run-length
 * byte array per grid cell, then sets sizeScale. SetBounds must run after Load, because it uses
 * sizeScale to snap the level rectangle to that grid; it then decodes only the cells inside the
 * rectangle, renumbered to level coordinates. DecompressRLE instead decodes every cell with world
 * numbering. Both decoders replace data and leave each visibleIndexes list ascending, so callers
 * can binary-search it.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

public class LOS : MonoBehaviour {
	private const string Header = "LOS";
	
	/// <summary>
	/// One entry per decoded cell; stays null until one of the decoders runs.
	/// </summary>
	[NonSerialized][HideInInspector] public Data[] data;
	/// <summary>
	/// Raw runs from Load, one per world grid cell, kept so either decoder can run again.
	/// </summary>
	[NonSerialized][HideInInspector] public CompressedData[] compressedData;

	[NonSerialized][HideInInspector] public byte numOfTilesPerPatchSide = 16;
	/// <summary>
	/// Added to the eye height at both ends of a sight ray; the terrain-specific offsets below are
	/// added to ground heights by LOSProcessor.
	/// </summary>
	[NonSerialized][HideInInspector] public float offset = 12f;
	[NonSerialized][HideInInspector] public float forestOffset = 20;
	[NonSerialized][HideInInspector] public float fortificationsOffset = 10;
	[NonSerialized][HideInInspector] public float denseForestOffset = 30;
	[NonSerialized][HideInInspector] public float scrubOffset = 10;
	[NonSerialized][HideInInspector] public float wheatfieldOffset = 5;
	
	[NonSerialized][HideInInspector] public float levelBoundsWidth;
	[NonSerialized][HideInInspector] public float levelBoundsHeight;
	[NonSerialized][HideInInspector] public float levelBoundsMinX;
	[NonSerialized][HideInInspector] public float levelBoundsMinY;
	
	/// <summary>
	/// Cells per row of the world grid; ToLevelIndex uses it to split a flat index into x and y.
	/// </summary>
	public int width;
	public int height;

	[NonSerialized][HideInInspector] public int levelWidth;
	[NonSerialized][HideInInspector] public int levelHeight;

	[NonSerialized][HideInInspector] public float sizeScale;
	
	public float tileSize;
	public TextAsset binary;
	
	public Texture2D lightMap;
	
	/// <summary>
	/// Level rectangle in world grid cells, set by SetBounds; the min values are inclusive and the
	/// max values exclusive.
	/// </summary>
	private int levelMinX;
	private int levelMinY;
	private int levelMaxX;
	private int levelMaxY;

	public class Data {
		public ushort[] visibleIndexes;
	}
	
	public class CompressedData{
		public byte[] rle;
	}

	public bool Load()
	{
		if (binary == null)
		{
			return false;
		}
		
		var stream = new MemoryStream(binary.bytes);
		var reader = new BinaryReader(stream);
		
		// A header mismatch returns false before any field is changed.
		var h = reader.ReadString();
		if (h != Header)
		{
			return false;
		}
		// Fields must be read in exactly this order to match the file layout.
		numOfTilesPerPatchSide = reader.ReadByte();
		offset = reader.ReadSingle();
		forestOffset = reader.ReadSingle();
		fortificationsOffset = reader.ReadSingle();
		denseForestOffset = reader.ReadSingle();
		scrubOffset = reader.ReadSingle();
		wheatfieldOffset = reader.ReadSingle();
		// Cell count, then for each cell a 32-bit byte length followed by that many run bytes.
		var l = reader.ReadInt32();
		compressedData = new CompressedData[l];
		for (var i = 0; i < l; i++)
		{
			var rleLength = reader.ReadInt32();
			compressedData[i] = new CompressedData()
			{
				rle = reader.ReadBytes(rleLength),
			};
		}

		// World size of one grid cell: with tileSize 1 it is 1500 / 128 = 11.71875. SetBounds
		// divides by it, so Load must run first.
		sizeScale = tileSize * 1500 / 128;
		
		return true;
	}

	public void SetBounds(Bounds levelBounds)
	{
		var minX = levelBounds.min.x;
		var minY = levelBounds.min.z;

		var maxX = levelBounds.max.x;
		var maxY = levelBounds.max.z;
		
		// Level bounds use x and z, snapped against the terrain extent with step sizeScale.
		MathHelper.SnapMinMax(ref minX, ref maxX, TerrainModifiersManager.instance.terrainBoundsMinX, TerrainModifiersManager.instance.terrainBoundsMinX + 
		                      TerrainModifiersManager.instance.terrainBoundsWidth, sizeScale);
		MathHelper.SnapMinMax(ref minY, ref maxY, TerrainModifiersManager.instance.terrainBoundsMinY, TerrainModifiersManager.instance.terrainBoundsMinY + 
		                      TerrainModifiersManager.instance.terrainBoundsHeight, sizeScale);
		
		levelBoundsWidth = maxX - minX;
		levelBoundsHeight = maxY - minY;
		
		levelBoundsMinX = minX;
		levelBoundsMinY = minY;
		
		
		// Truncating casts turn world positions into cell numbers; for example, terrain min 0,
		// sizeScale 10 and level min 35 give cell 3.
		levelMinX = (int)((levelBoundsMinX - TerrainModifiersManager.instance.terrainBoundsMinX) / sizeScale);
		levelMinY = (int)((levelBoundsMinY - TerrainModifiersManager.instance.terrainBoundsMinY) / sizeScale);
		levelMaxX = (int)(((levelBoundsMinX + levelBoundsWidth) - TerrainModifiersManager.instance.terrainBoundsMinX) / sizeScale);
		levelMaxY = (int)(((levelBoundsMinY + levelBoundsHeight) - TerrainModifiersManager.instance.terrainBoundsMinY) / sizeScale);
		
		levelWidth = levelMaxX - levelMinX;
		levelHeight = levelMaxY - levelMinY;
		
		// Replaces data with the level-only tables.
		LevelDecompressRLE();
	}
	
	public void DecompressRLE()
	{
		if (compressedData == null || compressedData.Length == 0)
		{
			return;
		}

		var length = compressedData.Length;
		data = new Data[length];
		var tempVisibleIndexes = new List<ushort>();
		var sum = 0;
		for (var i = 0; i < length; i++)
		{
			tempVisibleIndexes.Clear();
			var compressedDatum = compressedData[i];
			var datum = new Data();
			// Runs alternate between visible and hidden, starting with visible, so a leading 0
			// makes the first real run hidden.
			var write = true;
			var sourceIndex = 0;
			for (var j = 0; j < compressedDatum.rle.Length; j++)
			{
				var count = compressedDatum.rle[j];
				if (write)
				{
					for (int k = 0; k < count; k++)
					{
						tempVisibleIndexes.Add((ushort)(sourceIndex + k));
						sum++;
					}
				}

				sourceIndex += count;

				// A 255 run keeps the same state so that longer runs can span several bytes: [255,
				// 10, 3] marks cells 0 to 264 visible and then skips 3, while [2, 3, 1] gives 0, 1
				// and 5.
				if (count != 0xff)
				{
					write = !write;
				}
			}

			datum.visibleIndexes = tempVisibleIndexes.ToArray();
			data[i] = datum;
		}
		
		// Each index is a two-byte ushort, so this logs megabytes used.
		Debug.Log("Los memory usage total: " + sum * 2f / (1024 * 1024));
	}
	
	private void LevelDecompressRLE()
	{
		if (compressedData == null || compressedData.Length == 0)
		{
			return;
		}

		var length = compressedData.Length;
		// Sized for the level rectangle. Slots fill in the order cells are met, which for a
		// row-major world grid matches their level index.
		data = new Data[levelWidth * levelHeight];
		var tempVisibleIndexes = new List<ushort>();
		var sum = 0;
		var validIndexesCount = 0;
		for (var i = 0; i < length; i++)
		{
			// Cells outside the level get no entry.
			var index = ToLevelIndex(i);
			if (index < 0)
			{
				continue;
			}
			tempVisibleIndexes.Clear();
			var compressedDatum = compressedData[i];
			var datum = new Data();
			var write = true;
			var sourceIndex = 0;
			for (var j = 0; j < compressedDatum.rle.Length; j++)
			{
				var count = compressedDatum.rle[j];
				if (write)
				{
					for (int k = 0; k < count; k++)
					{
						// Visible cells are renumbered to level indexes, and those outside are
						// dropped; row-major order keeps the list ascending.
						var anotherIndex = ToLevelIndex(sourceIndex + k);
						if (anotherIndex < 0)
						{
							continue;
						}
						tempVisibleIndexes.Add((ushort)anotherIndex);
						sum++;
					}
				}

				sourceIndex += count;

				if (count != 0xff)
				{
					write = !write;
				}
			}

			datum.visibleIndexes = tempVisibleIndexes.ToArray();
			data[validIndexesCount++] = datum;
		}
		
		Debug.Log("Los memory usage total: " + sum * 2f / (1024 * 1024));
	}

	private int ToLevelIndex(int worldIndex)
	{
		// The index is cut to 16 bits first, matching the ushort lists.
		var worldIndexUShort = (ushort) worldIndex;
		var worldX = worldIndexUShort % width;
		var worldY = worldIndexUShort / width;

		// Example: width 100, level min (10, 5) and levelWidth 40. World index 612 is (12, 6),
		// giving 2 + 1 × 40 = 42. An x below 10 returns -1.
		if (worldX < levelMinX || worldY < levelMinY || worldX >= levelMaxX || worldY >= levelMaxY)
		{
			return -1;
		}

		var levelX = worldX - levelMinX;
		var levelY = worldY - levelMinY;
		var levelIndex = levelX + (levelY * levelWidth);

		return levelIndex;
	}
}
