/*
 * Finds the terrain tiles that block sight between groups of grid cells. The constructor copies
 * the height map, raising each sample by the offset for its terrain type from the LOS settings and
 * capping it at 255. For each source cell, UpdateOccluders looks for any target in the precomputed
 * visible list in los.data. When it finds none, it traces a ray to every target with LineOfSight,
 * which collects each crossed tile whose ground rises above the ray.
 */
using System;
using System.Collections.Generic;
using GOAP;

public class LOSProcessor {
	private readonly byte[] heightData;
	private readonly LOS los;
	private readonly int terrainWidth;
	/// <summary>
	/// Tile indexes of blocking tiles, without duplicates; rebuilt by each UpdateOccluders call.
	/// </summary>
	public List<int> occluders = new List<int>();
	/// <summary>
	/// tData must hold one terrain byte per height sample, since it is indexed alongside hData.
	/// </summary>
	public LOSProcessor(byte[] hData, byte[] tData, int width, LOS los)
	{
		this.los = los;
		this.terrainWidth = width;
		heightData = new byte[hData.Length];
		for (var i = 0; i < hData.Length; i++)
		{
			switch (tData[i])
			{
				case (byte)ETerrain.Wheatfield: 
					// Mathf.Min caps the sum before the byte cast, so a sample of 252 with offset
					// 5 becomes 255 instead of wrapping.
					heightData[i] = (byte) UnityEngine.Mathf.Min(255, hData[i] + los.wheatfieldOffset); 
					break;
				case (byte)ETerrain.Scrub:
					heightData[i] = (byte) UnityEngine.Mathf.Min(255, hData[i] + los.scrubOffset);
					break;
				case (byte)ETerrain.Forest: 
					heightData[i] = (byte) UnityEngine.Mathf.Min(255, hData[i] + los.forestOffset); 
					break;
				case (byte)ETerrain.Fortifications: 
					heightData[i] = (byte) UnityEngine.Mathf.Min(255, hData[i] + los.fortificationsOffset); 
					break;
				case (byte)ETerrain.DenseForest: 
					heightData[i] = (byte) UnityEngine.Mathf.Min(255, hData[i] + los.denseForestOffset); 
					break;
				default:
					heightData[i] = hData[i];
					break;
			}
		}
	}
	
	private void Swap(ref int a, ref int b)
	{
		var temp = a;
		a = b;
		b = temp;
	}
	
	/// <summary>
	/// Undoes the axis swap of a steep line; each row holds terrainWidth × 128 samples.
	/// </summary>
	private float Altitude(bool steep, int x, int y)
	{
		var actualX = steep ? y : x;
		var actualY = steep ? x : y;
		return heightData[actualY * terrainWidth * 128 + actualX];
	}
	
	private void LineOfSight(int x0, int y0, int x1, int y1)
	{
		var patch = 128f / los.numOfTilesPerPatchSide;
		// Stepping along the longer axis, with x increasing, gives one sample per column.
		var steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
		if (steep)
		{
			Swap(ref x0, ref y0);
			Swap(ref x1, ref y1);
		}
		if (x0 > x1)
		{
			Swap(ref x0, ref x1);
			Swap(ref y0, ref y1);
		}

		// Eye height at each end is ground plus los.offset, and the ray height is interpolated
		// linearly between the two ends.
		var startH = Altitude(steep, x0, y0) + los.offset;
		var endH = Altitude(steep, x1, y1) + los.offset;
		
		var deltax = x1 - x0;
		var deltay = y1 - y0;
		
		var deltaerr = (float)deltay / deltax;
		var deltaHerr = (endH-startH)/ deltax;
		var y = y0 + deltaerr;
		var hTemp = startH + deltaHerr;
		// Endpoints are skipped, so points that are equal or one step apart add nothing.
		for (var x = x0 + 1; x <= x1 - 1; ++x)
		{
			// Ground height is blended between the two samples on either side of the fractional y;
			// for example, y 4.25 uses 75% of row 4 and 25% of row 5.
			var h = Altitude(steep, x, (int)y) * (1 - (y - (int) y)) + Altitude(steep, x, (int)y + 1) * (y - (int) y);
			if (h > hTemp)
			{
				// patch is samples per tile: 16 tiles per side gives 8, so sample 20 lies in tile
				// 2.
				var tileX = (int)((steep ? y : x) / patch);
				var tileY = (int)((steep ? x : y) / patch);
				var tileIndex = tileX + tileY * los.numOfTilesPerPatchSide * terrainWidth;

				var exists = false;
				// A linear scan keeps occluders free of duplicates.
				for (var i = 0; i < occluders.Count; i++)
				{
					if (occluders[i] == tileIndex)
					{
						exists = true;
						break;
					}
				}

				if (!exists)
				{
					occluders.Add(tileIndex);
				}
			}



			y += deltaerr;
			hTemp += deltaHerr;
		}
	}
	
	public void UpdateOccluders(List<UnitModel.LOSGrid> sourceGrid, List<UnitModel.LOSGrid> targetGrid)
	{
		occluders.Clear();
		var w = terrainWidth * 128;
		var patch = 128f / los.numOfTilesPerPatchSide;

		for (var i = 0; i < sourceGrid.Count; i++)
		{
			var sourceUnitIndex = sourceGrid[i].index;
			

			// Converts a tile index to sample coordinates: with patch 8 and terrainWidth 1 (w
			// 128), tile 17 gives 136, so x is 8 and y is 1 × 8 = 8.
			var normalSourceUnitIndex = (int)(sourceUnitIndex * patch + 0.5f);
			var sourceX = normalSourceUnitIndex % w;
			var sourceY = (int)((normalSourceUnitIndex / w) * patch);
			
			
			var takeAll = false;

			for (var j = 0; j < targetGrid.Count; j++)
			{
				var targetUnitIndex = targetGrid[j].index;
				// Binary search, which works because visibleIndexes is ascending; a hit on any
				// target sets takeAll.
				var visibleIndeces = los.data[sourceUnitIndex].visibleIndexes;
				var left = 0;
				var right = visibleIndeces.Length - 1;
				var middle = (left + right) / 2;
				while (left <= right)
				{
					if (visibleIndeces[middle] < targetUnitIndex)
					{
						left = middle + 1;
					}
					else if (visibleIndeces[middle] == targetUnitIndex)
					{
						takeAll = true;
						break;
					}
					else
					{
						right = middle - 1;
					}

					middle = (left + right) / 2;
				}
			}

			for (var j = 0; j < targetGrid.Count; j++)
			{
				var targetUnitIndex = targetGrid[j].index;
				var normalTargetIndex = (int) (targetUnitIndex * patch + 0.5f);
				var targetX = normalTargetIndex % w;
				var targetY = (int) ((normalTargetIndex / w) * patch);

				// When any target is in the precomputed list, no rays are traced for this source.
				if (takeAll)
				{
					continue;
				}
				
				LineOfSight(sourceX, sourceY, targetX, targetY);
			}
		}
	}
} 
