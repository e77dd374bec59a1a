/*
 * Positions the soldier sprites ("dots") of one unit around the unit's position and direction, and
 * moves and animates them. RebuildFormation lays out a base grid of slot offsets from the entity's
 * spacing and assigns each alive dot a row and column. GetOffsets derives jittered copies of that
 * grid per movement state on demand. UpdatePositions runs each frame: it picks a state from the
 * unit flags, moves every dot toward its rotated slot (or a melee target) within terrain, bounds
 * and path limits, chooses animation and facing, and rebuilds the unit's rectangles. The kill,
 * limber and dismount methods reorder data.dots, so dots[0..aliveDots) stay alive and
 * [aliveDots..renderDots) hold visible dead dots.
 */
using System;
using UnityEngine;

namespace GOAP.Modifier
{
	public class Regiment
	{
		/// <summary>
		/// Offset states that select which jittered slot grid a dot uses; the numeric values index
		/// offsetsData.
		/// </summary>
		public enum EOffset
		{
			Idle = 0,
			Move = 1,
			Run = 2,
			Retreat = 3,
			Melee = 4,
			Base = 5,
			/// <summary>
			/// Serves both as the array size and as a "no state" marker on dots: RebuildFormation
			/// sets it so UpdatePositions adopts the current state at once, without a transition
			/// delay.
			/// </summary>
			NumOfOffsets = 6
		}

		/// <summary>
		/// A growable jagged grid of slot offsets for one state, indexed [row][column]. Rows are
		/// reused across rebuilds rather than reallocated.
		/// </summary>
		private class OffsetData
		{
			public int rowsCount;

			/// <summary>
			/// Row arrays can be longer than the current column count, because AddRow keeps any
			/// existing row that is already big enough.
			/// </summary>
			public Vector2[][] rows;

			/// <summary>
			/// False means the grid is stale and GetOffsets must regenerate it from the base grid
			/// before use.
			/// </summary>
			public bool actual;

			public OffsetData(int initiealRowsCount)
			{
				rows = new Vector2[initiealRowsCount][];
			}

			/// <summary>
			/// Appends one row of at least columnSize entries. The backing array grows by 10
			/// whenever the next index would reach its end, which keeps one spare slot. For
			/// example, with length 3 and rowsCount 2, 3 &gt;= 3 grows it to 13.
			/// </summary>
			public void AddRow(int columnSize)
			{
				if (rowsCount + 1 >= rows.Length)
				{
					var array = new Vector2[rows.Length + 10][];
					for (int i = 0; i < rows.Length; i++)
					{
						array[i] = rows[i];
					}
					rows = array;
				}
				// Reuses a previous row when it is long enough, so values left from an earlier
				// layout remain until they are overwritten.
				if (rows[rowsCount] == null || rows[rowsCount].Length < columnSize)
				{
					rows[rowsCount] = new Vector2[columnSize];
				}
				rowsCount++;
			}
		}

		/// <summary>
		/// Half of 255: lookup index i maps to the value (i - 127.5) / 127.5 in [-1, 1], or to the
		/// angle i / 127.5 * PI in [0, 2PI].
		/// </summary>
		private const float LookupPeriod = 127.5f;

		/// <summary>
		/// Distances below this count as standing still when choosing an animation.
		/// </summary>
		private const float minMoveDist = 0.005f;

		private readonly UnitModel data;

		/// <summary>
		/// One cached grid per EOffset value. Slot 5 (Base) is the unjittered layout that
		/// RebuildFormation writes and the other grids copy.
		/// </summary>
		private readonly OffsetData[] offsetsData = new OffsetData[6];

		private int columnsCount;

		private int rowsCount;

		/// <summary>
		/// Arc cosine in degrees, sampled over [-1, 1] in 256 steps; UpdatePositions uses it to
		/// turn a movement direction into a facing sector.
		/// </summary>
		private static readonly float[] _acosLookupTable;

		private static readonly float[] _cosLookupTable;

		private static readonly float[] _sinLookupTable;

		/// <summary>
		/// Scratch local-space bounding box shared between UpdatePositions and PrepareRectPoints.
		/// PrepareRectPoints pads and scales it in place, so each call sees the previous call's
		/// result.
		/// </summary>
		private float minNewX = float.MaxValue;

		private float minNewY = float.MaxValue;

		private float maxNewX = float.MinValue;

		private float maxNewY = float.MinValue;

		/// <summary>
		/// Reused buffer for the four rotated rectangle corners passed to the rect Update calls.
		/// </summary>
		private readonly Vector2[] rectPoints = new Vector2[4];

		/// <summary>
		/// Output buffers that PrepareRectPoints fills and that are passed by ref to the rect
		/// Update calls.
		/// </summary>
		private Vector2 dimesions = Vector3.zero;

		private Vector2 rectCenter = Vector3.zero;

		public MoraleThresholdModifiersProperties moraleModifiers;

		/// <summary>
		/// Registers with the object tracker under the unit's string id, then builds the initial
		/// formation.
		/// </summary>
		public Regiment(UnitModel data, MoraleThresholdModifiersProperties moraleModifiers)
		{
			LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
			this.data = data;
			this.moraleModifiers = moraleModifiers;
			// Must come after both fields are assigned, because RebuildFormation reads data and
			// moraleModifiers.
			RebuildFormation();
		}

		/// <summary>
		/// Fills the three 256-entry tables once for all instances.
		/// </summary>
		static Regiment()
		{
			_acosLookupTable = new float[256];
			_cosLookupTable = new float[256];
			_sinLookupTable = new float[256];
			for (int i = 0; i < 256; i++)
			{
				// Index 0 gives acos(-1) = 180 degrees and index 255 gives acos(1) = 0; the factor
				// 57.29578 converts radians to degrees.
				_acosLookupTable[i] = Mathf.Acos((i - LookupPeriod) / LookupPeriod) * 57.29578f;
				_cosLookupTable[i] = Mathf.Cos(i / LookupPeriod * (float)Math.PI);
				_sinLookupTable[i] = Mathf.Sin(i / LookupPeriod * (float)Math.PI);
			}
		}

		/// <summary>
		/// Teleports every alive dot to its slot in the given state's grid. The slot (x, y) is
		/// treated as local (x, 0, y) and passed through the unit's transform, and pos is then
		/// derived from that world point.
		/// </summary>
		public void InitDotPositions(EOffset state)
		{
			var transform = data.transform;
			var offsets = GetOffsets(state);
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				var offset = offsets.rows[dot.placeholderY][dot.placeholderX];
				dot.placeHolderPos = transform.TransformPoint(offset.x, 0f, offset.y);
				dot.pos = dot.placeHolderPos.ConvertPos();
			}
		}

		/// <summary>
		/// Width is columns times column spacing. Height is rows times line spacing plus the
		/// per-row corrections for as many rows as both counts allow.
		/// </summary>
		private Vector2 GetSize()
		{
			var entity = data.entity;
			var width = entity.columnSpacing * (float)columnsCount;
			var height = entity.lineSpacing * (float)rowsCount;
			var corrections = entity.lineSpacingCorrection;
			for (int i = 0; i < rowsCount && i < corrections.Length; i++)
			{
				height += corrections[i];
			}
			return new Vector2(width, height);
		}

		/// <summary>
		/// Staggers each alive dot's start time randomly between now and now plus
		/// (artilleryUnloadDuration - limberingTime); instant starts them all now. A stop time of
		/// float.MaxValue keeps the phase open until StopLimbering sets a real stop time.
		/// </summary>
		public void StartLimbering(bool instant = false)
		{
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				dot.startLimberingTime = RuntimeVars.time + (instant ? 0f : RandomHelper.Range(0f, MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration - data.limberingTime));
				dot.stopLimberingTime = float.MaxValue;
			}
		}

		/// <summary>
		/// Saves the current alive count in dismountDots so CleanupDismounted can restore it. Each
		/// alive dot gets a staggered start time, and extra copies of dots are appended so the unit
		/// grows while dismounting. The grid is then rebuilt for the larger count.
		/// </summary>
		public void StartDismounting()
		{
			var aliveDots = data.aliveDots;
			var dismountSoldiers = Config.gameSettings.unitSettings.cavalry.dismountSoldiers;
			var dismountedCount = 0f;
			data.dismountDots = aliveDots;
			for (int i = 0; i < aliveDots; i++)
			{
				var dot = data.dots[i];
				if (!dot.isAlive)
				{
					continue;
				}
				dot.startLimberingTime = RuntimeVars.time + RandomHelper.Range(0f, Config.gameSettings.unitSettings.cavalry.dismountDuration - data.dismountingTime);
				dot.stopLimberingTime = float.MaxValue;
				// Accumulates dismountSoldiers per dot. A copy is appended only while the
				// truncated total exceeds renderDots. For example, with 10 render dots and 2 per
				// soldier, the first copies appear at the sixth dot (total 12, so two copies).
				dismountedCount += dismountSoldiers;
				for (int j = data.renderDots; j < (int)dismountedCount; j++)
				{
					// New copies start fully transparent and are counted as both rendered and
					// alive.
					data.dots[data.renderDots++] = new Dot(dot)
					{
						renderAlpha = 0f
					};
					data.aliveDots++;
				}
			}
			RebuildFormation();
		}

		/// <summary>
		/// Staggers each alive dot's end of limbering randomly within limberingTime from now.
		/// </summary>
		public void StopLimbering()
		{
			for (int i = 0; i < data.aliveDots; i++)
			{
				data.dots[i].stopLimberingTime = RuntimeVars.time + RandomHelper.Range(0f, data.limberingTime);
			}
		}

		/// <summary>
		/// No-op unless a dismount count was saved. Otherwise it cuts the alive and rendered ranges
		/// back to that count, clears it and rebuilds the grid.
		/// </summary>
		public void CleanupDismounted()
		{
			if (data.dismountDots <= 0)
				return;
			data.aliveDots = data.dismountDots;
			data.renderDots = data.dismountDots;
			data.dismountDots = 0;
			RebuildFormation();
		}

		/// <summary>
		/// Staggers stop times and back-dates the animation switch time by 0.3 s, so the next
		/// UpdatePositions can change animation at once. It also records in dismountDots the index
		/// where the alive count first exceeds aliveDots / dismountSoldiers, and then rebuilds.
		/// </summary>
		public void StopDismounting()
		{
			var limberingSoldiers = Config.gameSettings.unitSettings.cavalry.dismountSoldiers;
			var stopDismuntingDots = data.aliveDots / limberingSoldiers;
			var aliveCount = 0;
			data.dismountDots = 0;
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				dot.stopLimberingTime = RuntimeVars.time + RandomHelper.Range(0f, data.dismountingTime);
				dot.lastAnimationSwitchTime = RuntimeVars.realtimeSinceStartup - 0.3f;

				if (dot.isAlive)
					aliveCount++;

				// dismountDots is set only once, on the first index that passes the threshold; it
				// stays 0 if the threshold is never passed.
				if (aliveCount > stopDismuntingDots && data.dismountDots == 0)
					data.dismountDots = i;
			}
			RebuildFormation();
		}

		/// <summary>
		/// Recomputes grid size for the alive count and formation, marks every cached state grid
		/// stale, and rewrites the base grid. It then resets each dot's offset state and reassigns
		/// slots. Formations other than Line and RoadColumn throw.
		/// </summary>
		public void RebuildFormation()
		{
			data.entity.GetPlaceholdersResolution(out columnsCount, out rowsCount, data.aliveDots, data.formation);
			// Invalidating all caches makes the next GetOffsets for each state rebuild its jitter
			// from the new base grid.
			for (int i = offsetsData.Length - 1; i >= 0; i--)
			{
				if (offsetsData[i] != null)
				{
					offsetsData[i].actual = false;
				}
			}
			var offsetData = offsetsData[5];
			if (offsetData == null)
			{
				offsetData = new OffsetData(rowsCount);
				offsetsData[5] = offsetData;
			}
			offsetData.actual = true;
			offsetData.rowsCount = 0;
			switch (data.formation)
			{
				case EFormation.Line:
				case EFormation.RoadColumn:
					{
						// Column l sits at startX + l * columnSpacing, where startX is minus half
						// the columns' total width.
						float startX = columnsCount * data.entity.columnSpacing * -0.5f;
						var size = GetSize();
						float halfHeight = size.y / 2f;
						// Large infantry units get a gap down the middle of the line: see the
						// per-column shift below.
						var largeUnit = data.Kind == EUnitKind.Infantry && data.HP >= Config.gameSettings.unitSettings.infantry.largeUnitThreshold;
						for (int j = 0; j < rowsCount; j++)
						{
							// Rows step down from +halfHeight by lineSpacing. In Line formation
							// each row is also pushed further down by the sum of the corrections
							// of all rows in front of it.
							float rowY = halfHeight - (float)j * data.entity.lineSpacing;
							if (data.formation == EFormation.Line)
							{
								for (int k = 0; k < j && k < data.entity.lineSpacingCorrection.Length; k++)
								{
									rowY -= data.entity.lineSpacingCorrection[k];
								}
							}
							offsetData.AddRow(columnsCount);
							var row = offsetData.rows[j];
							for (int l = 0; l < columnsCount; l++)
							{
								var offset = new Vector2(startX + (float)l * data.entity.columnSpacing, rowY);
								if (largeUnit)
								{
									// The left half of the columns (l < columnsCount / 2) moves by
									// -0.5 interval and the right half by +0.5. With 6 columns,
									// columns 0–2 move left and 3–5 move right, which opens a full
									// interval between them.
									offset.x += Config.gameSettings.unitSettings.infantry.largeUnitColumnInterval * ((l >= columnsCount / 2) ? 0.5f : (-0.5f));
								}
								row[l] = offset;
							}
						}
						break;
					}
				default:
					throw new Exception($"Unknown formation {data.formation}");
			}
			for (int m = 0; m < data.aliveDots; m++)
			{
				var dot = data.dots[m];
				// Dots standing in the Idle grid are frozen for a rearrange delay, scaled by the
				// morale modifiers, before walking to their new slots. When randomness is off they
				// use the midpoint of the range.
				if (dot.lastOffsetState == EOffset.Idle)
				{
					var dotsRearrangeDelayMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMin * moraleModifiers.dotsRearrangeDelayMin;
					var dotsRearrangeDelayMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMax * moraleModifiers.dotsRearrangeDelayMax;
					dot.freezeTime = RuntimeVars.time + (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(dotsRearrangeDelayMin, dotsRearrangeDelayMax) : ((dotsRearrangeDelayMin + dotsRearrangeDelayMax) * 0.5f));
				}
				// The marker makes UpdatePositions take the current state directly on its next
				// pass, instead of scheduling a delayed transition.
				dot.newOffsetState = dot.lastOffsetState = EOffset.NumOfOffsets;
			}
			AssignPlaceholders();
		}

		/// <summary>
		/// Returns the grid for a state, creating it lazily and regenerating it from the base grid
		/// when it is stale. Each regeneration draws new uniform jitter within ± the appearance
		/// range for that state. The jitter stays fixed until the next RebuildFormation.
		/// </summary>
		private OffsetData GetOffsets(EOffset offsetType)
		{
			var offsetData = offsetsData[(int)offsetType];
			if (offsetData == null)
			{
				offsetData = new OffsetData(rowsCount) { actual = false };
				offsetsData[(int)offsetType] = offsetData;
			}
			// The Base grid is always marked actual by RebuildFormation, so it never reaches the
			// switch below.
			if (!offsetData.actual)
			{
				offsetData.rowsCount = 0;
				var baseOffsetData = offsetsData[5];
				for (int i = 0; i < rowsCount; i++)
				{
					offsetData.AddRow(columnsCount);
					var rows = offsetData.rows[i];
					for (int j = 0; j < columnsCount; j++)
					{
						// A lone dot always sits exactly on the unit position, with no jitter.
						if (data.aliveDots == 1)
						{
							rows[j] = Vector2.zero;
						}
						else
						{
							var offset = baseOffsetData.rows[i][j];
							switch (offsetType)
							{
								case EOffset.Idle:
									offset.x += RandomHelper.Range(-data.appearance.randomOffset.idleX, data.appearance.randomOffset.idleX);
									offset.y += RandomHelper.Range(-data.appearance.randomOffset.idleZ, data.appearance.randomOffset.idleZ);
									break;
								case EOffset.Move:
									offset.x += RandomHelper.Range(-data.appearance.randomOffset.movingX, data.appearance.randomOffset.movingX);
									offset.y += RandomHelper.Range(-data.appearance.randomOffset.movingZ, data.appearance.randomOffset.movingZ);
									break;
								case EOffset.Run:
									offset.x += RandomHelper.Range(-data.appearance.randomOffset.runningX, data.appearance.randomOffset.runningX);
									offset.y += RandomHelper.Range(-data.appearance.randomOffset.runningZ, data.appearance.randomOffset.runningZ);
									break;
								case EOffset.Retreat:
									offset.x += RandomHelper.Range(-data.appearance.randomOffset.retreatingX, data.appearance.randomOffset.retreatingX);
									offset.y += RandomHelper.Range(-data.appearance.randomOffset.retreatingZ, data.appearance.randomOffset.retreatingZ);
									break;
								case EOffset.Melee:
									offset.x += RandomHelper.Range(-data.appearance.randomOffset.meleeX, data.appearance.randomOffset.meleeX);
									offset.y += RandomHelper.Range(-data.appearance.randomOffset.meleeZ, data.appearance.randomOffset.meleeZ);
									break;
								default:
									throw new Exception($"Unknown offsetType {offsetType}");
							}
							rows[j] = offset;
						}
					}
				}
				offsetData.actual = true;
			}
			return offsetData;
		}

		/// <summary>
		/// Fills the grid row by row in dots order: dot i gets row i / columnsCount and column i %
		/// columnsCount. A partly filled last row is spread across the full width.
		/// </summary>
		private void AssignPlaceholders()
		{
			switch (data.formation)
			{
				case EFormation.Line:
				case EFormation.RoadColumn:
					{
						for (int i = 0; i < data.aliveDots; i++)
						{
							var dot = data.dots[i];
							dot.placeholderY = i / columnsCount;
							dot.placeholderX = i % columnsCount;
							// Number of dots from this one's row to the end; below columnsCount
							// only in the last, partial row.
							int dotsInRow = data.aliveDots - dot.placeholderY * columnsCount;
							if (dotsInRow < columnsCount)
							{
								// Spreads the partial row evenly. For example, with 4 columns and
								// 2 dots, column 0 becomes round(0.5 * 4 / 2) = 1 and column 1
								// becomes round(1.5 * 2) = 3. The last dot always rounds to at
								// most columnsCount - 1.
								dot.placeholderX = Mathf.RoundToInt(((float)dot.placeholderX + 0.5f) * columnsCount / dotsInRow);
							}
						}
						break;
					}
				default:
					throw new Exception($"Unknown formation {data.formation}");
			}
		}

		/// <summary>
		/// Spreads alive dots over the fortification's placeholders at an even stride and records
		/// each dot's placeholder index. setPos also moves the dots there at once instead of
		/// letting them walk.
		/// </summary>
		public void FillFortification(bool setPos = true)
		{
			var fortification = data.Fortification;
			// A stride of at least 1 means no two dots share a placeholder. With 20 placeholders
			// and 8 dots the stride is 2.5, giving indices 0, 2, 5, 7, 10, 12, 15, 17. With 5
			// placeholders and 8 dots the stride is 1, so dots 5–7 overflow.
			float step = fortification.placeholders.Length / (float)data.aliveDots;
			if (step < 1)
				step = 1;
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				if (i * step < fortification.placeholders.Length)
				{
					var offset = fortification.runtimeOffsets[(int)(i * step)];
					dot.placeHolderPos.x = offset.x;
					dot.placeHolderPos.z = offset.y;
					dot.fortificationInd = (int)(i * step);
				}
				else
				{
					// Overflow dots are parked invisibly at the fortification center, and the -1
					// index marks them as having no place.
					dot.placeHolderPos.x = fortification.Center.x;
					dot.placeHolderPos.z = fortification.Center.z;
					dot.fortificationInd = -1;
					dot.renderAlpha = 0f;
				}
				if (setPos)
				{
					dot.pos.x = dot.placeHolderPos.x;
					dot.pos.y = dot.placeHolderPos.z;
				}
			}
		}

		/// <summary>
		/// Per-frame update of all dots toward pos, facing dir, moving each at most maxDist scaled
		/// by its speed modifier. It also refreshes the idle, unit, melee and UI rectangles and
		/// fades dead dots' offsets. dir is expected to be a unit vector with y ignored.
		/// </summary>
		public void UpdatePositions(Vector3 pos, Vector3 dir, float maxDist)
		{
			// Local slot (ox, oy) maps to world (ox*cos + oy*sin + posX, -ox*sin + oy*cos + posY),
			// with cos = dir.z and sin = dir.x. So +y in the grid points along dir. For dir (0, 0,
			// 1) the offsets are added unchanged.
			float dirX = dir.z;
			float dirY = dir.x;
			float posX = pos.x;
			float posY = pos.z;
			float cosA = dirX;
			float sinA = dirY;
			minNewX = float.MaxValue;
			minNewY = float.MaxValue;
			maxNewX = float.MinValue;
			maxNewY = float.MinValue;
			// The Idle grid's extents, measured before any dot moves, size idleRect. They also set
			// the minimum half-extents of the UI rectangle at the end.
			var idleOffsets = GetOffsets(EOffset.Idle);
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				var offset = idleOffsets.rows[dot.placeholderY][dot.placeholderX];
				if (offset.x < minNewX)
				{
					minNewX = offset.x;
				}
				if (offset.x > maxNewX)
				{
					maxNewX = offset.x;
				}
				if (offset.y < minNewY)
				{
					minNewY = offset.y;
				}
				if (offset.y > maxNewY)
				{
					maxNewY = offset.y;
				}
			}
			float halfWidth = (maxNewX - minNewX) * 0.5f;
			float halfHeight = (maxNewY - minNewY) * 0.5f;

			// Must run while minNew* still hold the idle extents; the bounds are reset right after
			// so the dot loop can gather the dots' own extents.
			PrepareRectPoints(rectPoints, cosA, sinA, posX, posY, data.unmergerRectScale.x, data.unmergerRectScale.y);
			data.idleRect.Update(rectPoints, ref rectCenter, ref dimesions);

			minNewX = float.MaxValue;
			minNewY = float.MaxValue;
			maxNewX = float.MinValue;
			maxNewY = float.MinValue;
			// Stays Idle when no movement flag is set.
			var state = EOffset.Idle;
			bool artilleryFast = data.flags[(int)EUnitState.Shutter];
			bool isFallingBack = data.flags[(int)EUnitState.Fallback];
			bool isCharging = data.flags[(int)EUnitState.Charging];
			bool isPreparing = data.flags[(int)EUnitState.Shooting];
			bool isAiming = data.flags[(int)EUnitState.Aiming];
			bool isReloading = data.flags[(int)EUnitState.Reloading];
			bool isInMelee = data.flags[(int)EUnitState.MeleeCombat];
			bool isRetreating = data.flags[(int)EUnitState.Retreating];
			bool isRunning = data.flags[(int)EUnitState.Running];
			bool isHurrying = data.flags[(int)EUnitState.Skirmish];
			bool isLimbering = data.flags[(int)EUnitState.Limbered] || data.flags[(int)EUnitState.Limbering];
			bool isDismounting = data.flags[(int)EUnitState.Dismounting];
			bool meleeStance = data.flags[(int)EUnitState.Surrendered];
			bool inBounds = data.inBounds;
			bool ignoreBounds = data.flags[(int)EUnitState.CanCrossBorder];
			var fortification = data.Fortification;
			bool inFortification = fortification != null;
			// Melee freezing in fortifications applies only when the player preference is on and
			// the unit occupies a fortification.
			bool freezeMelee = (!MonoBehaviourSingleton<PlayerPreferences>.instance.freezeMeleeInFortification) ? false : inFortification;
			float deltaTime = RuntimeVars.deltaTime;
			// TurnOnPlace overrides all other states. After that, retreat beats fall back, fall back
			// beats run or charge, and those beat Walking.
			if (data.flags[(int)EUnitState.TurnOnPlace])
			{
				state = EOffset.Idle;
			}
			else if (isRetreating)
			{
				state = EOffset.Retreat;
			}
			else if (isFallingBack)
			{
				state = EOffset.Move;
			}
			else if (isCharging || isRunning)
			{
				state = EOffset.Run;
			}
			else if (data.flags[(int)EUnitState.Walking])
			{
				state = EOffset.Move;
			}

			// Fetched once per frame; regenerates the state's jitter if RebuildFormation has
			// invalidated it.
			var offsets = GetOffsets(state);
			var transitionDelayMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsTransitionDelayMin * moraleModifiers.dotsTransitionDelayMin;
			var transitionDelayMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsTransitionDelayMax * moraleModifiers.dotsTransitionDelayMax;
			var speedMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsSpeedMin;
			var speedMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsSpeedMax;
			var min = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsSpeedUpdatePeriodMin;
			var max = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsSpeedUpdatePeriodMax;
			var time = RuntimeVars.time;
			var realtimeSinceStartup = RuntimeVars.realtimeSinceStartup;
			// A zero frame delta counts as paused.
			var paused = RuntimeVars.deltaTime == 0f;
			// Ships never move or animate their dots through this path.
			if (data.Type == EUnitType.Ship)
			{
				paused = true;
				maxDist = 0f;
			}
			var invCellSize = 1f / TerrainController.CELL_SIZE;
			float sumX = 0f;
			float sumY = 0f;
			float sumAbsX = 0f;
			float sumAbsY = 0f;
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];

				if (paused)
				{
					dot.lastAnimationSwitchTime = realtimeSinceStartup;
					dot.lastRotationSwitchTime = realtimeSinceStartup;
				}

				var animation = dot.animation;
				bool canAdvanceAnimation = true;
				float offsetX;
				float offsetY;
				float targetX;
				float targetY;
				if (inFortification)
				{
					if (dot.fortificationInd >= 0)
					{
						var runtimeOffset = fortification.runtimeOffsets[dot.fortificationInd];
						targetX = runtimeOffset.x;
						targetY = runtimeOffset.y;
					}
					else
					{
						targetX = fortification.Center.x;
						targetY = fortification.Center.z;
						dot.renderAlpha = 0f;
					}
				}
				else
				{
					// First update after a rebuild: adopt the current state immediately.
					if (dot.lastOffsetState == EOffset.NumOfOffsets)
					{
						dot.lastOffsetState = state;
					}
					// On a state change the dot keeps its old slot until a random per-dot delay
					// expires, so the unit reshapes gradually. For example, entering Move at time
					// 10 with delays of 0.2–0.6 might switch this dot at 10.4.
					if (dot.lastOffsetState != state)
					{
						// Schedules a transition when none is pending toward the current state,
						// restarting the timer if the state changed again.
						if (dot.newOffsetState == EOffset.NumOfOffsets || dot.newOffsetState != state)
						{
							dot.newOffsetState = state;
							dot.newOffsetTime = time + (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(transitionDelayMin, transitionDelayMax) : ((transitionDelayMin + transitionDelayMax) * 0.5f));
							var lastOffset = GetOffsets(dot.lastOffsetState).rows[dot.placeholderY][dot.placeholderX];
							offsetX = lastOffset.x;
							offsetY = lastOffset.y;
						}
						else if (dot.newOffsetTime > time)
						{
							// Transition still waiting: keep using the previous state's slot.
							var lastOffset = GetOffsets(dot.lastOffsetState).rows[dot.placeholderY][dot.placeholderX];
							offsetX = lastOffset.x;
							offsetY = lastOffset.y;
						}
						else
						{
							// Leaving Idle adds a rearrange freeze before the dot moves; other
							// transitions clear any freeze.
							if (dot.lastOffsetState == EOffset.Idle)
							{

								var dotsRearrangeDelayMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMin * moraleModifiers.dotsRearrangeDelayMin;
								var dotsRearrangeDelayMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMax * moraleModifiers.dotsRearrangeDelayMax;
								dot.freezeTime = time + (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(dotsRearrangeDelayMin, dotsRearrangeDelayMax) : ((dotsRearrangeDelayMin + dotsRearrangeDelayMax) * 0.5f));
							}
							else
							{
								dot.freezeTime = 0f;
							}
							dot.lastOffsetState = dot.newOffsetState;
							dot.newOffsetState = EOffset.NumOfOffsets;
							var newOffset = offsets.rows[dot.placeholderY][dot.placeholderX];
							offsetX = newOffset.x;
							offsetY = newOffset.y;
						}
					}
					else
					{
						var currentOffset = offsets.rows[dot.placeholderY][dot.placeholderX];
						offsetX = currentOffset.x;
						offsetY = currentOffset.y;
						dot.newOffsetState = EOffset.NumOfOffsets;
					}
					// Rotates the chosen local slot into world space around the unit position;
					// fortification dots skip this and use fixed placeholder positions.
					targetX = offsetX * cosA + offsetY * sinA + posX;
					targetY = -offsetX * sinA + offsetY * cosA + posY;
				}
				if (!ignoreBounds)
				{
					// When the unit is inside the field, each target coordinate is clamped to the
					// field. When the unit is outside but this dot's target is strictly inside,
					// each axis on which the unit lies beyond an edge is snapped to that edge.
					var gameFieldMin = TerrainController.instance.minGameFieldPos;
					var gameFieldMax = TerrainController.instance.maxGameFieldPos;
					if (inBounds)
					{
						// Keep the dot inside the game field
						if (targetX < gameFieldMin.x)
						{
							targetX = gameFieldMin.x;
						}
						else if (targetX > gameFieldMax.x)
						{
							targetX = gameFieldMax.x;
						}
						if (targetY < gameFieldMin.y)
						{
							targetY = gameFieldMin.y;
						}
						else if (targetY > gameFieldMax.y)
						{
							targetY = gameFieldMax.y;
						}
					}
					else if (targetX > gameFieldMin.x && targetX < gameFieldMax.x && targetY > gameFieldMin.y && targetY < gameFieldMax.y)
					{
						// Unit is outside the game field, but the dot is inside
						if (posX <= gameFieldMin.x)
						{
							targetX = gameFieldMin.x;
						}
						else if (posX > gameFieldMax.x)
						{
							targetX = gameFieldMax.x;
						}
						if (posY <= gameFieldMin.y)
						{
							targetY = gameFieldMin.y;
						}
						else if (posY > gameFieldMax.y)
						{
							targetY = gameFieldMax.y;
						}
					}
				}
				// Holds the dot in place, while still letting facing and animation update, during
				// fortification melee or while a dot fights with freezePosition set.
				bool freezeMovement = (isInMelee && freezeMelee) || (animation == EAnimation.Melee && dot.inMelee && dot.freezePosition && data.kind != EUnitKind.Artillery);
				// Uses the speed modifier from earlier frames; a re-roll further down takes effect
				// next frame.
				float maxStep = maxDist * dot.randomSpeedModifier;
				float newX = targetX;
				float newY = targetY;
				// A melee pairing ends when the target dot dies or moves farther than
				// dotsMeleeMaxDist. If the pairing was mutual, this dot's enemyCount is
				// decremented.
				if (dot.followDot)
				{
					var diffX = targetX - dot.pos.x;
					var diffY = targetY - dot.pos.y;
					var sqrDistance = diffX * diffX + diffY * diffY;
					var distance = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsMeleeMaxDist;
					if (!dot.targetDot.isAlive || sqrDistance > distance * distance)
					{
						dot.followDot = false;
						if (dot.targetDot.targetDot == dot)
						{
							dot.enemyCount--;
						}
						dot.targetDot = null;
					}
				}
				// meleePos always holds the formation target, before any melee chase replaces
				// targetX/targetY.
				dot.meleePos.x = newX;
				dot.meleePos.y = newY;
				if (dot.followDot && data.kind != EUnitKind.Artillery)
				{
					// A chasing dot heads for its target dot's position and stays put once within
					// targetStopDistance. A frozen melee dot returns to its jittered Melee slot
					// instead.
					if (!dot.freezePosition)
					{
						var toTargetX = dot.pos.x - dot.targetDot.pos.x;
						var toTargetY = dot.pos.y - dot.targetDot.pos.y;
						var sqrTargetDistance = toTargetX * toTargetX + toTargetY * toTargetY;
						if (sqrTargetDistance <= dot.targetStopDistance * dot.targetStopDistance)
						{
							targetX = dot.pos.x;
							targetY = dot.pos.y;
						}
						else
						{
							targetX = dot.targetDot.pos.x;
							targetY = dot.targetDot.pos.y;
						}
					}
					else
					{
						var meleeOffset = GetOffsets(EOffset.Melee).rows[dot.placeholderY][dot.placeholderX];
						offsetX = meleeOffset.x;
						offsetY = meleeOffset.y;
						targetX = offsetX * cosA + offsetY * sinA + posX;
						targetY = -offsetX * sinA + offsetY * cosA + posY;
					}
					// placeHolderPos is set directly to the formation target when it lies within
					// one step of it. Otherwise it is offset by a step capped the same way as the
					// dot's own movement.
					float placeholderDiffX = newX - dot.placeHolderPos.x;
					float placeholderDiffY = newY - dot.placeHolderPos.z;
					float sqrPlaceholderDistance = placeholderDiffX * placeholderDiffX + placeholderDiffY * placeholderDiffY;
					if (sqrPlaceholderDistance > maxStep * maxStep)
					{
						var placeholderDistance = Mathf.Sqrt(sqrPlaceholderDistance);
						float step = (!(placeholderDistance - maxStep > MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.spriteSpeedAccelerateDistance)) ? maxStep : (maxStep * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.spriteSpeedAcceleratePower);
						if (step > placeholderDistance)
						{
							step = placeholderDistance;
						}
						float ratio = step / placeholderDistance;
						placeholderDiffX *= ratio;
						placeholderDiffY *= ratio;
						dot.placeHolderPos.x = newX + placeholderDiffX;
						dot.placeHolderPos.z = newY + placeholderDiffY;
					}
					else
					{
						dot.placeHolderPos.x = newX;
						dot.placeHolderPos.z = newY;
					}
				}
				else
				{
					// Without a melee chase, the target is the formation target after bounds
					// clamping.
					targetX = newX;
					targetY = newY;
				}

				// Validate position is walkable
				int ySize = TerrainController.instance.ySize;
				int xSize = TerrainController.instance.xSize;
				var zeroOffset = TerrainController.instance.zeroOffset;
				// Cell index is the offset from the terrain origin divided by CELL_SIZE and
				// truncated to int. Indices outside the grid count as not walkable.
				int xIndex = (int)((targetX - zeroOffset.x) * invCellSize);
				int yIndex = (int)((targetY - zeroOffset.y) * invCellSize);
				bool isWalkable = false;
				if (xIndex >= 0 && xIndex < xSize && yIndex >= 0 && yIndex < ySize)
					isWalkable = (TerrainController.instance.cells[xIndex, yIndex].area & NavMeshArea.SoldierAreaMask) != 0;

				// Unwalkable targets are pulled toward the unit position in 10% steps, from 10% to
				// 90%, and the first walkable point is taken.
				if (!isWalkable)
				{
					// Search for a step back towards the unit position
					int i2 = 1;
					for (; i2 < 10; i2++)
					{
						var backStepPositionX = targetX + (data.position.x - targetX) * 0.1f * i2;
						var backStepPositionY = targetY + (data.position.z - targetY) * 0.1f * i2;
						xIndex = (int)((backStepPositionX - zeroOffset.x) * invCellSize);
						yIndex = (int)((backStepPositionY - zeroOffset.y) * invCellSize);
						if (xIndex >= 0 && xIndex < xSize && yIndex >= 0 && yIndex < ySize && ((TerrainController.instance.cells[xIndex, yIndex].area & NavMeshArea.SoldierAreaMask) != 0))
						{
							targetX = backStepPositionX;
							targetY = backStepPositionY;
							break;
						}
					}
					// Runs only when the search found a walkable point. It takes a further step of
					// the same fraction from that point toward the unit, and keeps it only if that
					// cell is walkable too.
					if (i2 < 10)
					{
						var backStepPositionX = targetX + (data.position.x - targetX) * 0.1f * i2;
						var backStepPositionY = targetY + (data.position.z - targetY) * 0.1f * i2;
						xIndex = (int)((backStepPositionX - zeroOffset.x) * invCellSize);
						yIndex = (int)((backStepPositionY - zeroOffset.y) * invCellSize);
						if (xIndex >= 0 && xIndex < xSize && yIndex >= 0 && yIndex < ySize && ((TerrainController.instance.cells[xIndex, yIndex].area & NavMeshArea.SoldierAreaMask) != 0))
						{
							targetX = backStepPositionX; // Soldiers go back
							targetY = backStepPositionY; // Soldiers go back
						}
					}
					else
					{
						// No place to go back, move to the unit position
						targetX = data.position.x;
						targetY = data.position.z;
					}
				}

				float movX = targetX - dot.pos.x;
				float movY = targetY - dot.pos.y;
				float distanceToTarget = (float)Math.Sqrt(movX * movX + movY * movY);
				// A frozen dot targets its own position, so it neither moves nor builds a path.
				if (dot.freezeTime > time)
				{
					distanceToTarget = 0f;
					targetX = dot.pos.x;
					targetY = dot.pos.y;
				}
				// Only targets more than one cell away use pathfinding. The path is rebuilt when
				// there is none or the target has drifted more than one cell from the path's goal.
				if (distanceToTarget > TerrainController.CELL_SIZE && !inFortification)
				{
					if (dot.pathCornersIndex < 0)
					{
						dot.BuildPath(targetX, targetY);
					}
					else
					{
						var divX = targetX - dot.pathTarget.x;
						var divY = targetY - dot.pathTarget.y;
						if ((divX * divX + divY * divY) > (TerrainController.CELL_SIZE * TerrainController.CELL_SIZE))
							dot.BuildPath(targetX, targetY);
					}
					// Skips path corners already within one step and steers at the first farther
					// corner. Passing the last corner sets the index to -1, which leaves the
					// target on the last corner.
					while (dot.pathCornersIndex >= 0)
					{
						targetX = dot.pathCorners[dot.pathCornersIndex].x;
						targetY = dot.pathCorners[dot.pathCornersIndex].z;
						movX = targetX - dot.pos.x;
						movY = targetY - dot.pos.y;
						distanceToTarget = (float)Math.Sqrt(movX * movX + movY * movY);
						if (distanceToTarget < maxStep)
						{
							if (dot.pathCornersIndex + 1 < dot.pathCornersCount)
								dot.pathCornersIndex++;
							else
								dot.pathCornersIndex = -1;
						}
						else
						{
							break;
						}
					}
				}
				else
				{
					dot.pathCornersIndex = -1;
				}
				// Re-rolls the dot's speed modifier and the time of its next re-roll; with
				// randomness off both use the midpoint of their ranges.
				if (dot.nextSpeedModifierTime <= time)
				{
					dot.nextSpeedModifierTime = time + (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(min, max) : ((min + max) * 0.5f));
					dot.randomSpeedModifier = (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(speedMin, speedMax) : ((speedMin + speedMax) * 0.5f));
				}
				// A normal step is maxStep. When the remaining distance beyond it exceeds
				// spriteSpeedAccelerateDistance, the step is multiplied by
				// spriteSpeedAcceleratePower, but never beyond the target.
				if (distanceToTarget > maxStep)
				{
					var step = (!(distanceToTarget - maxStep > MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.spriteSpeedAccelerateDistance)) ? maxStep : (maxStep * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.spriteSpeedAcceleratePower);
					if (step > distanceToTarget)
					{
						step = distanceToTarget;
					}
					// Frozen dots skip only the position change; the direction is still normalized
					// for facing.
					if (!freezeMovement)
					{
						float ratio = step / distanceToTarget;
						dot.pos.x += movX * ratio;
						dot.pos.y += movY * ratio;
					}
					// From here on movX/movY is a unit direction and distanceToTarget is this
					// frame's step, which the animation choice and animation offset use.
					movX /= distanceToTarget;
					movY /= distanceToTarget;
					distanceToTarget = step;
				}
				else
				{
					if (!freezeMovement)
					{
						dot.pos.x = targetX;
						dot.pos.y = targetY;
					}
					// On arrival a chasing dot faces its target dot.
					if (dot.followDot && data.kind != EUnitKind.Artillery)
					{
						var divX = dot.targetDot.pos.x - dot.pos.x;
						var divY = dot.targetDot.pos.y - dot.pos.y;
						var t = 1.0f / Mathf.Sqrt(divX * divX + divY * divY);
						movX = divX * t;
						movY = divY * t;
					}
					else if (distanceToTarget <= Mathf.Epsilon)
					{
						// A dot with no remaining distance faces the unit's direction, as (dir.x,
						// dir.z).
						movX = dirY;
						movY = dirX;
					}
					else
					{
						movX /= distanceToTarget;
						movY /= distanceToTarget;
					}
				}
				// Non-chasing dots and artillery keep their placeholder on their current position.
				if (!dot.followDot || data.kind == EUnitKind.Artillery)
				{
					dot.placeHolderPos.x = dot.pos.x;
					dot.placeHolderPos.z = dot.pos.y;
				}
				if (data.kind == EUnitKind.Artillery)
				{
					dot.meleePos.x = dot.pos.x;
					dot.meleePos.y = dot.pos.y;
				}
				// Inverse of the slot rotation: for unit-length dir this recovers the dot's local
				// formation coordinates. Their extents and means drive the rectangles built after
				// the loop.
				float relX = dot.pos.x - posX;
				float relY = dot.pos.y - posY;
				float localX = relX * cosA - relY * sinA;
				float localY = relX * sinA + relY * cosA;
				sumX += localX;
				sumY += localY;
				sumAbsX += ((localX > 0f) ? localX : (-localX));
				sumAbsY += ((localY > 0f) ? localY : (-localY));
				if (localX < minNewX)
				{
					minNewX = localX;
				}
				if (localX > maxNewX)
				{
					maxNewX = localX;
				}
				if (localY < minNewY)
				{
					minNewY = localY;
				}
				if (localY > maxNewY)
				{
					maxNewY = localY;
				}

				// A dot in the Shoot animation keeps it; the branches below pick the first
				// matching animation in priority order.
				if (animation != EAnimation.Shoot)
				{
					EAnimation newAnimation;
					// Under this flag a dot moving at least minMoveDist plays MeleeMove and
					// otherwise MeleeWait.
					if (meleeStance)
					{
						newAnimation = ((!(distanceToTarget < minMoveDist)) ? EAnimation.MeleeMove : EAnimation.MeleeWait);
					}
					else if (isLimbering && time > dot.startLimberingTime && time < dot.stopLimberingTime)
					{
						newAnimation = EAnimation.Run;
						if (distanceToTarget < minMoveDist)
						{
							dot.animationStartTime = time;
							dot.animationOffsetTime = 0f;
						}
					}
					else if (isDismounting && time > dot.startLimberingTime && time < dot.stopLimberingTime)
					{
						newAnimation = ((!(distanceToTarget < minMoveDist)) ? EAnimation.MeleeMove : EAnimation.MeleeWait);
						if (distanceToTarget < minMoveDist)
						{
							dot.animationStartTime = time;
							dot.animationOffsetTime = 0f;
						}
					}
					else if (dot.followDot)
					{
						newAnimation = ((!(distanceToTarget > maxDist * 0.5f) || freezeMelee) ? EAnimation.WalkMelee : EAnimation.RunMelee);
					}
					else if (isAiming && distanceToTarget < minMoveDist)
					{
						if (data.kind == EUnitKind.Infantry && inFortification && i < fortification.placeholders.Length)
						{
							// One dot in every shootPeriod fires per volley. With a frequency of
							// 0.25 the period is 4, so dots 1, 5, 9, … Prepare when shootCount % 4
							// is in [1, 2), and the rest show Ready.
							float shootPeriod = 1f / fortification.infantryShootFrequency;
							newAnimation = ((Mathf.FloorToInt(i % shootPeriod) == Mathf.FloorToInt(data.shootCount % shootPeriod)) ? EAnimation.Prepare : EAnimation.Ready);
						}
						else
						{
							newAnimation = EAnimation.Aiming;
						}
					}
					else if (isPreparing && distanceToTarget < minMoveDist)
					{
						// A dot that was reloading goes to Ready rather than starting Prepare
						// again.
						newAnimation = ((animation == EAnimation.Reload) ? EAnimation.Ready : EAnimation.Prepare);
					}
					else if (isCharging && distanceToTarget >= minMoveDist)
					{
						newAnimation = EAnimation.Charge;
						if (animation != EAnimation.Charge)
						{
							// Pushing the switch times into the past lets charge and fallback
							// start, and turn, without the usual delay.
							dot.lastAnimationSwitchTime = float.MinValue;
							dot.lastRotationSwitchTime = float.MinValue;
						}
					}
					else if (isReloading && distanceToTarget < minMoveDist && !isInMelee)
					{
						newAnimation = EAnimation.Reload;
					}
					else if (isFallingBack && distanceToTarget >= minMoveDist)
					{
						newAnimation = EAnimation.Fallback;
						if (animation != EAnimation.Fallback)
						{
							dot.lastAnimationSwitchTime = float.MinValue;
							dot.lastRotationSwitchTime = float.MinValue;
						}
					}
					else if (distanceToTarget >= minMoveDist)
					{
						// Artillery speed depends only on the Shutter flag. Other kinds move fast
						// when running, retreating or under the Skirmish flag.
						newAnimation = ((data.kind == EUnitKind.Artillery) ? (artilleryFast ? EAnimation.FastMove : EAnimation.SlowMove) : ((!isRunning && !isRetreating && !isHurrying) ? EAnimation.SlowMove : EAnimation.FastMove));
					}
					else
					{
						newAnimation = ((!meleeStance) ? EAnimation.Wait : EAnimation.MeleeWait);
					}
					// A new animation is applied only after the wanted animation has differed from
					// the current one for 0.3 s of real time. Every frame they agree, the timer is
					// reset. This damps flicker between animations.
					if (newAnimation != animation)
					{
						if (realtimeSinceStartup - dot.lastAnimationSwitchTime >= 0.3f)
						{
							dot.animation = newAnimation;
							dot.animationStartTime = time;
							dot.animationOffsetTime = 0f;
							dot.freezeTime = 0f;
							canAdvanceAnimation = false;
						}
					}
					else
					{
						dot.lastAnimationSwitchTime = realtimeSinceStartup;
					}
				}
				if (inFortification)
				{
					// Dots in a fortification, and dots that are aiming or shooting, face the
					// unit's shooting direction instead of their movement direction.
					dot.rotationIndex = data.shootDirection;
				}
				else if (dot.animation != EAnimation.Shoot && dot.animation != EAnimation.Aiming)
				{
					// The index (1 - movY) * 127.5, masked to 0–255, looks up acos(-movY) in
					// degrees. movY = -1 gives index 255, which is 0 degrees, and movY = 1 gives
					// index 0, which is 180 degrees.
					float angle = _acosLookupTable[(int)((0f - movY + 1f) * LookupPeriod) & 0xFF];
					// Rightward movement mirrors the angle into 180–360 degrees, giving a full
					// circle measured the same way as CalcRotationIndex.
					if (movX > 0f)
					{
						angle = 360f - angle;
					}
					angle /= 22.5f;
					// 16 sectors of 22.5 degrees, rounded to the nearest sector, with 16 wrapping
					// to 0. For example, movX = 1 and movY = 0 gives about 269.8 degrees, which is
					// index 12; movX = -1 gives index 4.
					var rotationIndex = (int)(angle + 0.5f) % 16;
					if (dot.rotationIndex != rotationIndex)
					{
						// Facing changes no sooner than warriorRotationDelay after the last
						// change. While the facing already matches, the timer keeps resetting.
						if (realtimeSinceStartup - dot.lastRotationSwitchTime >= MonoBehaviourSingleton<UnitPreference>.instance.warriorRotationDelay)
						{
							if (dot.rotationIndex > rotationIndex)
							{
								dot.rotationIndex = (dot.rotationIndex - 1 + 16) % 16;
							}
							else
							{
								dot.rotationIndex = (dot.rotationIndex + 1) % 16;
							}
							dot.rotationIndex = rotationIndex;
							dot.lastRotationSwitchTime = realtimeSinceStartup;
						}
					}
					else
					{
						dot.lastRotationSwitchTime = realtimeSinceStartup;
					}
				}
				else
				{
					dot.rotationIndex = data.shootDirection;
				}
				// Skips animation speed matching on frames where the animation just changed or
				// time is not advancing.
				if (!canAdvanceAnimation || deltaTime <= 0f)
				{
					continue;
				}
				float speed;
				float maxDecelerationTime;
				switch (dot.animation)
				{
					case EAnimation.Run:
						speed = data.entProps.runSpeed;
						maxDecelerationTime = data.entProps.runMaxDeceleration;
						break;
					case EAnimation.Walk:
					case EAnimation.Captive:
						speed = data.entProps.walkSpeed;
						maxDecelerationTime = data.entProps.walkMaxDeceleration;
						break;
					case EAnimation.Charge:
						speed = data.entProps.chargeSpeed;
						maxDecelerationTime = data.entProps.chargeMaxDeceleration;
						break;
					default:
						continue;
				}
				// Adds the relative overspeed times deltaTime to the animation offset, floored at
				// the maximum deceleration. With speed 2, dt 0.1 and a 0.3 step, this gives (0.3 /
				// 0.2 - 1) * 0.1 = 0.05.
				float animationShift = distanceToTarget / (speed * deltaTime) - 1f;
				if (animationShift < maxDecelerationTime)
				{
					animationShift = maxDecelerationTime;
				}
				animationShift *= deltaTime;
				dot.animationOffsetTime += animationShift;
			}
			PrepareRectPoints(rectPoints, cosA, sinA, posX, posY, 1f, 1f);
			data.rect.Update(rectPoints, ref rectCenter, ref dimesions);
			data.rect.UpdateFrontIndex(dir);
			PrepareRectPoints(rectPoints, cosA, sinA, posX, posY, data.entProps.meleeRectScale.x, data.entProps.meleeRectScale.y);
			data.meleeRect.Update(rectPoints, ref rectCenter, ref dimesions);
			// The UI rect is centered on the dots' mean local position. Its half-size per axis is
			// the mean absolute offset, but at least the idle grid's half-extent.
			var xCenter = sumX / data.aliveDots;
			var yCenter = sumY / data.aliveDots;
			var xRange = sumAbsX / data.aliveDots;
			if (halfWidth > xRange)
			{
				xRange = halfWidth;
			}
			var yRange = sumAbsY / data.aliveDots;
			if (halfHeight > yRange)
			{
				yRange = halfHeight;
			}
			minNewX = xCenter - xRange;
			minNewY = yCenter - yRange;
			maxNewX = xCenter + xRange;
			maxNewY = yCenter + yRange;
			PrepareRectPoints(rectPoints, cosA, sinA, posX, posY, 1.1f, 1.1f);
			data.uiRect.Update(rectPoints, ref rectCenter, ref dimesions);
			// Dead but still rendered dots slide back from their death offset toward zero over
			// deadSoldierOffsetDuration. For example, with a duration of 2, one second after death
			// the offset is at half. Dots past the end are flagged readyToRemove.
			for (int j = data.aliveDots; j < data.renderDots; j++)
			{
				var deadDot = data.dots[j];
				var progress = (time - deadDot.timeOfDeath) / data.appearance.deadSoldierOffsetDuration;
				if (progress > 1f)
				{
					deadDot.readyToRemove = true;
					progress = 1f;
				}
				var remaining = 1f - progress;
				deadDot.currentDeadOffset.x = deadDot.deadOffset.x * remaining;
				deadDot.currentDeadOffset.y = deadDot.deadOffset.y * remaining;
			}
		}

		/// <summary>
		/// Same 16-sector facing as in UpdatePositions, using exact acos in radians. For example,
		/// (0, -1) gives 0 and (0, 1) gives 8.
		/// </summary>
		public static int CalcRotationIndex(float x, float y)
		{
			float angle = Mathf.Acos(0f - y);
			if (x > 0f)
			{
				angle = Mathf.PI * 2f - angle;
			}
			angle /= Mathf.PI / 8f;
			var rotationIndex = (int)(angle + 0.5f) % 16;
			return rotationIndex;
		}

		/// <summary>
		/// Turns the shared local bounding box into four world-space corners, and writes the rect's
		/// dimensions and center. The box is first padded to minDepth on each axis, then scaled
		/// about its center. The corners are rotated with the same transform as the dots and
		/// translated to the origin. The padded, scaled box is left in the fields.
		/// </summary>
		private void PrepareRectPoints(Vector2[] points, float cosA, float sinA, float origX, float origY, float xScale, float yScale)
		{
			var width = maxNewX - minNewX;
			var height = maxNewY - minNewY;
			var minDepth = data.minDepth;
			// A box thinner than minDepth is widened equally on both sides, so that, for example,
			// a single-row line still gets depth.
			if (width < minDepth)
			{
				var padX = (minDepth - width) * 0.5f;
				minNewX -= padX;
				maxNewX += padX;
				width = minDepth;
			}
			if (height < minDepth)
			{
				var padY = (minDepth - height) * 0.5f;
				minNewY -= padY;
				maxNewY += padY;
				height = minDepth;
			}
			// Scaling is about the box's own center, not the unit origin, so an off-center
			// formation stays where it is.
			var centerX = minNewX + width * 0.5f;
			var centerY = minNewY + height * 0.5f;
			maxNewX = centerX + (maxNewX - centerX) * xScale;
			minNewX = centerX + (minNewX - centerX) * xScale;
			maxNewY = centerY + (maxNewY - centerY) * yScale;
			minNewY = centerY + (minNewY - centerY) * yScale;
			width *= xScale;
			height *= yScale;
			points[0].x = maxNewX;
			points[0].y = maxNewY;
			points[1].x = maxNewX;
			points[1].y = minNewY;
			points[2].x = minNewX;
			points[2].y = minNewY;
			points[3].x = minNewX;
			points[3].y = maxNewY;
			dimesions.x = width;
			dimesions.y = height;
			rectCenter.x = 0f;
			rectCenter.y = 0f;
			// rectCenter is the mean of the four transformed corners.
			for (int i = 0; i < 4; i++)
			{
				var x = points[i].x;
				var y = points[i].y;
				points[i].x = x * cosA + y * sinA;
				points[i].y = -1f * x * sinA + y * cosA;
				points[i].x += origX;
				points[i].y += origY;
				rectCenter.x += points[i].x;
				rectCenter.y += points[i].y;
			}
			rectCenter.x *= 0.25f;
			rectCenter.y *= 0.25f;
		}

		/// <summary>
		/// Kills the dots for the drop from aliveDots to numOfAliveRegiments. For each death it
		/// picks a row and column band weighted by each side's share of this frame's damage. It
		/// then kills the alive dot nearest that column in that row.
		/// </summary>
		public void StartDeathAnimation(float[,] damagePerAttackSide, int numOfAliveRegiments)
		{
			float lightDamage = 0f;
			float heavyDamage = 0f;
			for (int i = 0; i < 6; i++)
			{
				heavyDamage += damagePerAttackSide[i, 0] + damagePerAttackSide[i, 1];
				lightDamage += damagePerAttackSide[i, 4] + damagePerAttackSide[i, 3] + damagePerAttackSide[i, 2];
			}

			// Nothing to animate when the survivor count already matches.
			if (numOfAliveRegiments == data.aliveDots)
				return;

			var deathInFirstRowProbability = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.deathInFirstRowProbability;
			int numberOfDeathSoldiers = data.aliveDots - numOfAliveRegiments;
			for (int i = 0; i < numberOfDeathSoldiers; i++)
			{
				// Cumulative thresholds over one uniform draw: sides 2 and 4 form the front band,
				// side 3 the rear, side 0 one flank, and the remainder the other flank. Each is a
				// share of currentFrameData.damage.
				float frontThreshold = (DamageCalculate(2, damagePerAttackSide) + DamageCalculate(4, damagePerAttackSide)) / data.currentFrameData.damage;
				float rearThreshold = frontThreshold + DamageCalculate(3, damagePerAttackSide) / data.currentFrameData.damage;
				float flankThreshold = rearThreshold + DamageCalculate(0, damagePerAttackSide) / data.currentFrameData.damage;
				float damageRandom = RandomHelper.Range(0, 1f);
				int row;
				int column;
				if (damageRandom < frontThreshold)
				{
					// Front deaths hit row 0 with probability deathInFirstRowProbability, or
					// always when there is one row, and otherwise row 1.
					row = ((RandomHelper.Range(0, 1f) <= deathInFirstRowProbability || rowsCount == 1) ? 0 : 1);
					column = RandomHelper.Range(0, columnsCount);
				}
				else if (damageRandom < rearThreshold)
				{
					row = ((RandomHelper.Range(0, 1f) <= deathInFirstRowProbability || rowsCount == 1) ? rowsCount - 1 : rowsCount - 2);
					column = RandomHelper.Range(0, columnsCount);
				}
				else if (damageRandom < flankThreshold)
				{
					row = RandomHelper.Range(0, rowsCount);
					// Flank deaths fall in the first or last flankRangeForDeath fraction of the
					// columns, in any row.
					column = RandomHelper.Range(0, (int)(MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.flankRangeForDeath * columnsCount));
				}
				else
				{
					row = RandomHelper.Range(0, rowsCount);
					column = RandomHelper.Range((int)((float)columnsCount * (1f - MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.flankRangeForDeath)), columnsCount);
				}
				// NearestAliveInRow returns -1 when the chosen row has no alive dot; that death is
				// logged and skipped.
				int deadIndex = NearestAliveInRow(column, row);
				if (deadIndex < 0)
				{
					Debug.LogError("Still alive");
					continue;
				}
				// Artillery picks the crew death animation with probability heavyDamage / (heavy +
				// light), and otherwise the gun death animation.
				EDeathAnimation deathAnimation = (EDeathAnimation)data.kind;
				if (data.kind == EUnitKind.Artillery)
				{
					float damage = heavyDamage + lightDamage;
					if (UnityEngine.Random.value < heavyDamage / damage)
					{
						deathAnimation = EDeathAnimation.ArtillerCrew;
						data.lightDamage += damage;
					}
					else
					{
						deathAnimation = EDeathAnimation.Artillery;
						data.heavyDamage += damage;
					}
				}
				KillDot(deadIndex, deathAnimation);
			}
		}

		/// <summary>
		/// Sums one side's damage: columns 2–4 from the passed table plus columns 0–1 from the
		/// unit's own damagePerAttackSide.
		/// </summary>
		private float DamageCalculate(int side, float[,] damagePerAttackSide)
		{
			float damage = 0f;
			damage += damagePerAttackSide[side, 3];
			damage += damagePerAttackSide[side, 2];
			damage += damagePerAttackSide[side, 4];
			damage += data.damagePerAttackSide[side, 0];
			return damage + data.damagePerAttackSide[side, 1];
		}

		/// <summary>
		/// Marks a dot dead, sets its death animation and random facing, and moves it out of the
		/// alive range. Dots from rows behind step forward along the way, and the grid shrinks if
		/// the last row empties.
		/// </summary>
		private void KillDot(int deadIndex, EDeathAnimation deathAnimation)
		{
			float time = RuntimeVars.time;
			var dot = data.dots[deadIndex];
			dot.isAlive = false;
			bool isLimbering = data.flags[(int)EUnitState.Limbered] || data.flags[(int)EUnitState.Limbering];
			// A dot that dies while running during limbering, or whose death spot is unwalkable,
			// is flagged for removal at once. Otherwise it gets a random death offset that
			// UpdatePositions fades out.
			if (isLimbering && dot.animation == EAnimation.Run)
			{
				dot.animationStartTime = -100000f;
				dot.readyToRemove = true;
			}
			else
			{
				var offsetX = RandomHelper.Range(-data.appearance.deadSoldierOffsetXRange, data.appearance.deadSoldierOffsetXRange);
				var offsetY = RandomHelper.Range(-data.appearance.deadSoldierOffsetYRange, data.appearance.deadSoldierOffsetYRange);
				var deadOffset = new Vector2(offsetX, offsetY);
				// The walkability check uses the offset scaled by 1.2, though the stored offset is
				// the unscaled one.
				var deadPos = dot.pos + deadOffset * 1.2f;
				if (TerrainController.instance.IsWalkable(deadPos, NavMeshArea.SoldierAreaMask))
				{
					dot.timeOfDeath = time;
					dot.deadOffset = deadOffset;
					dot.animationStartTime = time;
					dot.animationOffsetTime = 0f;
				}
				else
				{
					dot.animationStartTime = -100000f;
					dot.readyToRemove = true;
				}
			}
			dot.animation = ((deathAnimation == EDeathAnimation.ArtillerCrew) ? EAnimation.DeathArtillery : EAnimation.Death);
			dot.deathAnimation = deathAnimation;
			dot.rotationIndex = RandomHelper.Range(0, 16);
			var dotsRearrangeDelayMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMin * moraleModifiers.dotsRearrangeDelayMin;
			var dotsRearrangeDelayMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.dotsRearrangeDelayMax * moraleModifiers.dotsRearrangeDelayMax;
			var freezeTime = (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(dotsRearrangeDelayMin, dotsRearrangeDelayMax) : ((dotsRearrangeDelayMin + dotsRearrangeDelayMax) * 0.5f));
			// Move the first dot outside the fortification into the freed fortification place
			if (data.Fortification != null)
			{
				// Applies only when the dead dot was inside the placeholder range and more dots
				// are alive than there are placeholders. The first dot beyond that range, at index
				// placeholders.Length, takes over the freed slot and becomes visible.
				var placeholders = data.Fortification.placeholders;
				if (deadIndex < placeholders.Length && placeholders.Length < data.aliveDots)
				{
					data.dots[placeholders.Length].fortificationInd = dot.fortificationInd;
					data.dots[placeholders.Length].renderAlpha = 1f;
					dot.fortificationInd = -1;
				}
			}
			// Walks the dead dot toward the back: at each step the nearest alive dot in the next
			// row swaps places, in the array and in slot, with the dead one, until the dead dot
			// reaches the last row.
			while (dot.placeholderY + 1 < rowsCount)
			{
				var replacementIndex = NearestAliveInRow(dot.placeholderX, dot.placeholderY + 1);
				var replacement = data.dots[replacementIndex];
				data.dots[deadIndex] = replacement;
				data.dots[replacementIndex] = dot;
				var swap = dot.placeholderX;
				dot.placeholderX = replacement.placeholderX;
				replacement.placeholderX = swap;
				swap = dot.placeholderY;
				dot.placeholderY = replacement.placeholderY;
				replacement.placeholderY = swap;
				// A replacement that was standing still waits a rearrange delay before walking to
				// its new slot.
				if (replacement.animation == EAnimation.Wait)
				{
					replacement.freezeTime = time + freezeTime;
				}
				deadIndex = replacementIndex;
			}
			// Shifts the rest of the alive range down one place so the dead dot lands at the last
			// alive index before the count is decremented.
			while (deadIndex + 1 < data.aliveDots)
			{
				data.dots[deadIndex] = data.dots[deadIndex + 1];
				deadIndex++;
			}
			data.dots[deadIndex] = dot;
			data.aliveDots--;
			// Must run after aliveDots is decremented, so the dead dot is not counted as occupying
			// the last row.
			CheckLastRow();
			// Invisible dead dots are also shifted past the render range, so only visible dead
			// dots stay between aliveDots and renderDots.
			if (dot.renderAlpha <= 0f)
			{
				while (deadIndex + 1 < data.renderDots)
				{
					data.dots[deadIndex] = data.dots[deadIndex + 1];
					deadIndex++;
				}
				data.dots[deadIndex] = dot;
				data.renderDots--;
			}
		}

		/// <summary>
		/// Drops the last grid row from rowsCount once no alive dot occupies it. At most one row is
		/// removed per call.
		/// </summary>
		private void CheckLastRow()
		{
			int lastRow = rowsCount - 1;
			for (int i = data.aliveDots - 1; i >= 0; i--)
			{
				if (data.dots[i].placeholderY == lastRow)
				{
					return;
				}
			}
			rowsCount--;
		}

		/// <summary>
		/// Returns the index in the alive range of the alive dot in the given row whose column is
		/// closest to column; on ties the earliest index wins. Returns -1 if there is none.
		/// </summary>
		private int NearestAliveInRow(float column, int row)
		{
			int result = -1;
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				if (dot.placeholderY != row || !dot.isAlive)
				{
					continue;
				}
				if (result < 0 || Mathf.Abs(data.dots[result].placeholderX - column) > Mathf.Abs(dot.placeholderX - column))
				{
					result = i;
				}
			}
			return result;
		}

		/// <summary>
		/// Mirrors every alive dot's column index within the grid. For example, with 5 columns, 0
		/// becomes 4 and 1 becomes 3.
		/// </summary>
		public void FlipDirection()
		{
			for (int i = 0; i < data.aliveDots; i++)
			{
				var dot = data.dots[i];
				dot.placeholderX = columnsCount - dot.placeholderX - 1;
			}
		}
	}
}
