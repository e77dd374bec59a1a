using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Set of angular sectors in degrees within [0, 360]. Holds up to 64 sectors at once, counting
/// those added before a merge; one more throws IndexOutOfRangeException.
/// </summary>
public class Sectors {
	private const int ContainerSize = 64;

	// Temporary sector
	public struct Sector {
		public float startAngle;
		public float endAngle;
		public Sector(float start, float end) {
			startAngle = start;
			endAngle = end;
		}
	}

	// Helper class to sort sectors according to start angle.
	private class SectorsComparer : IComparer<Sector> {

		public int Compare (Sector s1, Sector s2) {
			if (s1.startAngle == s2.startAngle) {
				return 0;
			} else {
				return (s1.startAngle > s2.startAngle) ? 1 : -1;
			}
		}
	}

	// Current sectors count
	public int sectorsCount = 0;
	// Sectors container with enough space to be stored
	private readonly Sector[] sectors = new Sector[ContainerSize];

	// Normalized sectors count
	private int normSectorsCount = 0;
	// Normalized sectors without intervals (angles less than 0 or greater than 359).
	// Max two normalized sectors.
	private readonly Sector[] normSectors = new Sector[2];

	// We need extra memory to sort sectors
	private readonly SectorsComparer sectorsComparer = new SectorsComparer();

	// Normalize arriving sector.
	// Process of normalization:
	// - Remove 360-degree intervals
	// - Move from negative angles to positive angles.
	// - Transform out of range intervals to two sectors that contained in range.
	// For example sector [-90..90] will be transformed into [0..90] and [270..360] sectors.
	private void Normalize(ref Sector sector) {
		var start = sector.startAngle;
		var end = sector.endAngle;

		var dAngle = end - start;

		// If angle is 360 degrees or -360 degrees sectors are equivalent.
		// In this case we should store only one sector.
		if (dAngle >= 360 || dAngle <= -360) {
			normSectors[0].startAngle = 0;
			normSectors[0].endAngle = 360;
			normSectorsCount = 1;
			return;
		}

		// C# % keeps the sign of the dividend, e.g. -90 % 360 is -90, hence the shift into [0,
		// 360).
		start = start % 360;

		if (start < 0) start = 360 + start;

		end = end % 360;
		
		if (end < 0) end = 360 + end;

		// Zero-length sector.
		// We have nothing to do with this sector.
		if (start == end) {
			normSectorsCount = 0;
			return;
		}

		// Wrapping sector, e.g. [300, 30] becomes [300, 360] and [0, 30].
		if (start > end) {
			normSectors[0].startAngle = start;
			normSectors[0].endAngle = 360;

			normSectors[1].startAngle = 0;
			normSectors[1].endAngle = end;

			normSectorsCount = 2;
		} else {
			normSectors[0].startAngle = start;
			normSectors[0].endAngle = end;
			
			normSectorsCount = 1;
		}
	}

	// Two sectors intersection check
	private static bool Intersect(ref Sector s1, ref Sector s2) {
		// Touching ends count as intersecting, so adjacent sectors merge.
		return s1.startAngle > s2.endAngle || s1.endAngle < s2.startAngle ? false : true;
	}

	// Return maximal difference between two sectors.
	// Gap can be calculated in two cases:
	// - No sectors - Entire circle is gap
	// - One or more sectors - Arc between boundies of two sectors.
	// Important - Sectors can't be merged, here we just calculate gap.
	public float MaxGap {
		get {
			if (sectorsCount == 0) return 360;
			if (sectorsCount == 1) return 360 - (sectors[0].endAngle - sectors[0].startAngle);

			// Sorting reorders the stored sectors in place.
			Array.Sort(sectors, 0, sectorsCount, sectorsComparer);

			// Gap across 0 degrees. Example: [10, 50] and [300, 350] give 10 + 360 - 350 = 20 here
			// and 250 between them, so 250.
			var max = sectors[0].startAngle + 360 - sectors[sectorsCount-1].endAngle;

			for (int i = 0; i < sectorsCount-1; i++) {
				var d = sectors[i+1].startAngle - sectors[i].endAngle;
				if (d > max) {
					max = d;
				}
			}

			return max;
		}
	}

	// Return visibility range after merge.
	// If the gap between two sectors is not bigger than gapThreshold,
	// sectors will be merged and we fill the gap between them to narrow the view
	public float Coverage(float gapThreshold) {
		// With two or more sectors the stored sectors change for good: gaps at or below
		// gapThreshold are filled.
		if (sectorsCount == 0) {
			return 0;
		}

		if (sectorsCount == 1) {
			return sectors[0].endAngle - sectors[0].startAngle;
		}
			
		MergeSectors(gapThreshold);

		return GetTotalAngle();
	}

	/// <summary>
	/// Each insert is merged at once, so stored sectors never overlap or touch.
	/// </summary>
	public void AddSector(Sector newSector) {
		Normalize(ref newSector);

		for (var i = 0; i < normSectorsCount; i++) {
			sectors[sectorsCount++] = normSectors[i];
		}
            
		MergeSectors();
	}

	public void MergeFrom(Sectors sectorsSource) {
		for (int i_count = sectorsSource.sectorsCount, i = 0; i < i_count; i++) {
			sectors[sectorsCount++] = sectorsSource.sectors[i];
		}

		MergeSectors();
	}

	// Sector del could not be must normalized, 'cause it should be normalized 
	// during it's insertion
	public bool RemoveSector(Sector del) {
		bool wasremoved = false;

		Normalize(ref del);

		for (int delInd = 0; delInd < normSectorsCount; delInd++) {
			var delS = normSectors[delInd];

			// Walks backwards so the last sector swapped into slot i has already been checked.
			for (int i = sectorsCount - 1; i >= 0; i--) {
				var curS = sectors[i];

				if (!Intersect(ref curS, ref delS)) {
					continue;
				}

				// Set on mere touching too, so true can be returned with nothing removed.
				wasremoved = true;

				if (curS.startAngle >= delS.startAngle && curS.startAngle < delS.endAngle) {
					curS.startAngle = delS.endAngle;
				}

				if (curS.endAngle > delS.startAngle && curS.endAngle <= delS.endAngle) {
					curS.endAngle = delS.startAngle;
				}

				// curS is closed, remove it
				if (curS.startAngle >= curS.endAngle) {
					if (i != --sectorsCount) {
						sectors[i] = sectors[sectorsCount];
					}

					continue;
				}

				// special case
				// delete sector is inside cursector
				// therefore one sector should be splitted into two
				if (curS.startAngle < delS.startAngle && curS.endAngle > delS.endAngle) {
					var sect = new Sector(delS.endAngle, curS.endAngle);
					curS.endAngle = delS.startAngle;
					sectors[i] = curS;
					// The right part is appended through AddSector.
					AddSector(sect);
					break;
				}

				sectors[i] = curS;
			}
		}

		return wasremoved;
	}

	public bool IsInside(float angle) {
		for (int i_count = sectorsCount, i = 0; i < i_count; i++) {
			var sector = sectors[i];

			if (angle >= sector.startAngle && angle <= sector.endAngle) {
				return true;
			}
		}
	
		return false;
	}

	public float GetTotalAngle() {
		var ac = 0f;
		
		for (int i_count = sectorsCount, i = 0; i < i_count; i++) {
			var s = sectors[i];

			ac += s.endAngle - s.startAngle;
		}
		
		return ac;
	}

	void MergeSectors() {
		for (var i = 0; i < sectorsCount - 1; i++) {
			var s_i = sectors[i];

			for (var j = i + 1; j < sectorsCount; j++) {
				var s_j = sectors[j];

				// remove second sector and merge with current
				if (Intersect(ref s_i, ref s_j)) {
					s_i.startAngle = Mathf.Min(s_i.startAngle, s_j.startAngle);
					s_i.endAngle = Mathf.Max(s_i.endAngle, s_j.endAngle);
					
					// Swap-remove: the last sector fills slot j, order is not kept.
					if (j != --sectorsCount) {
						sectors[j] = sectors[sectorsCount];
					}

					// The loop's j++ then restarts at i + 1 against the widened sector.
					j = i; // current sector has got new angles, check should be started again
				}
			}

			sectors[i] = s_i;
		}
	}

	void MergeSectors(float gapThreshold) {
		Array.Sort(sectors, 0, sectorsCount, sectorsComparer);

		for (var i = 0; i < sectorsCount - 1; i++) {
			var s1 = sectors[i];

			var j = i + 1;

			Sector s2 = sectors[j];

			// Merge sectors
			if (s2.startAngle - s1.endAngle <= gapThreshold) {
				// Only the end is stretched to the next start; no sector is removed, so
				// GetTotalAngle still counts each span once.
				sectors[i].endAngle = s2.startAngle;
			}
		}
		// Head-n-tail case
		if (sectors[0].startAngle + 360 - sectors[sectorsCount-1].endAngle <= gapThreshold) {
			sectors[0].startAngle = 0;
			sectors[sectorsCount-1].endAngle = 360;
		}
	}
}
