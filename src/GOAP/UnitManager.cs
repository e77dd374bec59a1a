/*
 * Runs the battle simulation for every unit in the scene. It keeps a packed array of live units
 * and a second array of every unit created, alive or dead. Each frame, Update takes these units
 * through visibility, neighbour range flags, melee pairing and damage, AI planning and rendering,
 * in a fixed order. A background thread advances the fog-of-war renderer between a start signal
 * sent mid-frame and a finish signal the main thread waits for before recolouring. The remaining
 * public methods are spatial and strength queries that AI and supply logic run over the same
 * arrays, plus creation, splitting and merging of units.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GOAP.AI;
using static GOAP.Modifier.Regiment;
using GOAP.PlannerAction;
using Sound;
using GOAP.Target;
using JetBrains.Annotations;
using UnityEngine;
using AI = GOAP.AI;
using ThreadPriority = System.Threading.ThreadPriority;

namespace GOAP
{
	/// <summary>
	/// Scene singleton. Live units sit in units[0..unitsCount), and each unit's index field equals
	/// its slot. Removal swaps the last unit into the gap, so slot order is not stable between
	/// frames.
	/// </summary>
	public class UnitManager : MonoBehaviourSingleton<UnitManager>
	{
		/// <summary>
		/// Scratch buffer for UpdateMeleeStates. Each pass refills it from slot 0, so only entries
		/// below that pass's count are meaningful.
		/// </summary>
		private readonly Neighbor[] neighborsPool = new Neighbor[UnitManager.ContainerSize];
		/// <summary>
		/// Buffer returned by UnitsInRadius. Every call overwrites it, so a caller must finish
		/// reading one result before asking again.
		/// </summary>
		private readonly UnitModel[] unitsPool = new UnitModel[ContainerSize];

		private const string NorthUnitsPoolName = "NorthUnits";
		private const string SouthUnitsPoolName = "SouthUnits";

		public const float BorderExtents = 100f;
		public const int ContainerSize = 256;

		/// <summary>
		/// Multiplies a squared range, so the effective radius grows by sqrt(1.2), about 1.095: a
		/// responseRange of 100 gives a squared limit of 12000, roughly a 109.5 radius.
		/// </summary>
		private const float SupplyRangeFactor = 1.2f;

		/// <summary>
		/// Seconds of RuntimeVars.time between full LOS and collider refreshes, and also how long a
		/// neighbour record counts as fresh through its lastUpdateTime.
		/// </summary>
		private const float FixedTimeStamp = 20.0f;

		/// <summary>
		/// Live units only. KillUnitImmediate removes an entry by moving the last live unit into
		/// its slot and nulling the old last slot.
		/// </summary>
		public readonly UnitModel[] units = new UnitModel[ContainerSize];
		/// <summary>
		/// Every created unit, killed ones included, until RemoveUnitImmediate takes it out. Lookup
		/// by id or string id searches this array, so dead units can still be found.
		/// </summary>
		public readonly UnitModel[] aliveAndDeads = new UnitModel[ContainerSize];
		/// <summary>
		/// Shared angular-sector accumulator. IsSurrounded and EnemySectorCoverage each reset its
		/// count before merging, so neither can run nested inside the other.
		/// </summary>
		private Sectors sectors = new Sectors();
#pragma warning disable CS0414
		/// <summary>
		/// Read by the fog-of-war thread after each wake-up. StopAllThreads sets it before
		/// signalling, so the thread sees it on its next loop check.
		/// </summary>
		private bool quitThreads = false;

		/// <summary>
		/// Start is set by the main thread in Update. The worker sets finish after one
		/// fowRenderer.Update, and Update waits on finish before calling UpdateColor.
		/// </summary>
		private AutoResetEvent updateFOWStartEvent;
		private AutoResetEvent updateFOWFinishEvent;
		private Thread threadUpdateFOW;

		/// <summary>
		/// Starts at MaxValue so the elapsed time in UpdateUnitsStats is negative, and no stat
		/// update runs, until OnMissionStart sets a real start time.
		/// </summary>
		private float statsUpdateTime = float.MaxValue;
#pragma warning restore CS0414

		/// <summary>
		/// Actions queued through AddPlannerAction. Each one is executed or released once in
		/// ExecuteDelayedActions, and then the list is emptied.
		/// </summary>
		private List<IPlannerAction> plannerActions = new List<IPlannerAction>();
		
		/// <summary>
		/// Billboard parameters for the debug enemy-LOS dots. StartLevel replaces this placeholder
		/// with values sized to the LOS cell scale.
		/// </summary>
		private float[] quadParams = new float[12];

		/// <summary>
		/// Four-corner scratch quad describing the corridor tested in HasEnemiesOnPath. It is
		/// rewritten on every call.
		/// </summary>
		private readonly Vector2[] pathPoints = new Vector2[4];
		/// <summary>
		/// Corner buffer for NavMeshPath.GetCornersNonAlloc in TryGetTargetForSupply. Corners
		/// beyond its 255 entries are not returned.
		/// </summary>
		private Vector3[] pathCorners = new Vector3[255];
		
		/// <summary>
		/// Zero, so the first UpdateColliders call finds the interval elapsed and runs the full LOS
		/// refresh.
		/// </summary>
		private float collidersUpdateTime = 0.0f;

		[NonSerialized]
		public int unitsCount = 0;
		/// <summary>
		/// Written into a unit's index field when it leaves the live array. UpdateColliders skips
		/// units carrying this index.
		/// </summary>
		public const int InvalidUnitIndex = 255;

		/// <summary>
		/// One flag per LOS grid cell, laid out row by row with width los.levelWidth. Cells seen by
		/// player-side units go here, cells seen by the other side go in losAITable, and the
		/// selected unit's own view goes in individualLosTable.
		/// </summary>
		private bool[] losTable;
		private bool[] losAITable;
		private bool[] individualLosTable;
		
		[NonSerialized]
		public int aliveAndDeadsCount = 0;
		
		/// <summary>
		/// fowRenderer draws losTable and is advanced on the worker thread. losRenderer draws
		/// individualLosTable for the selected-unit highlight and exists only when the enableLos
		/// preference was on at level start.
		/// </summary>
		private FOWRenderer fowRenderer;
		private FOWRenderer losRenderer;
		
		private Transform northUnitsParent;
		private Transform southUnitsParent;
		
		/// <summary>
		/// Real-time deadline up to which Update keeps animating losRenderer. Update pushes it
		/// forward while the game is paused, so the highlight does not run out during a pause.
		/// </summary>
		private float highlightUnitLosTime = 0;
		private UnitModel lastSelectedUnit;

		/// <summary>
		/// Render key for the debug enemy-LOS dot material, obtained in StartLevel.
		/// </summary>
		private int quadRendererKey;

		public event Action<UnitModel> OnUnitCreated;
		public event Action<UnitModel> OnUnitKilled;
		public event Action<UnitModel> OnUnitRemoved;
		
		/// <summary>
		/// Write-only switch. Before StartLevel has created fowRenderer the assignment does
		/// nothing.
		/// </summary>
		public bool FowEnable
		{
			set
			{
				if (fowRenderer != null)
				{
					fowRenderer.EnableRender = value;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
		}

		[UsedImplicitly]
		private void Start()
		{
			// Subscribes to mission start and creates the fog-of-war worker once per manager. The
			// worker blocks on the start event until the first Update with LOS data signals it.
			BattleLogic.instance.missionManager.OnMissionStart += this.OnMissionStart;
			
			updateFOWStartEvent = new AutoResetEvent(false);
			updateFOWFinishEvent = new AutoResetEvent(false);
			
			// Background thread, so it does not keep the process alive on exit. Destroy still
			// stops it explicitly through StopAllThreads.
			threadUpdateFOW = new Thread(UpdateFOW)
							  {
								  IsBackground = true
							  };
			threadUpdateFOW.Start();
			
			LevelManager.objectsTracker.AddTrackedObject(threadUpdateFOW, "UpdateFOW thread");
		}

		/// <summary>
		/// Discards the previous level's renderers, then sizes the three LOS tables to the level
		/// grid. Without LOS data the renderers stay null, which is why Update guards renderer use
		/// with los checks.
		/// </summary>
		public void StartLevel()
		{
			if (fowRenderer != null)
			{
				fowRenderer.OnDestroy();
				fowRenderer = null;
			}
			
			if (losRenderer != null)
			{
				losRenderer.OnDestroy();
				losRenderer = null;
			}

			LOS los = TerrainModifiersManager.instance.los;
			
			if (los != null)
			{
				// One table entry per grid cell, for example a 128 by 64 grid gives 8192 entries
				// in each table.
				int length = los.levelWidth * los.levelHeight;
				
				losTable = new bool[length];
				losAITable = new bool[length];
				individualLosTable = new bool[length];

				// Both renderers take the tables allocated just above, so these calls must follow
				// the allocation.
				InitFogOfWar();
				InitLos();

				quadParams = UnitView.GroundBillboardParams(los.sizeScale, los.sizeScale);
				// The debug dot buffer is sized to the cell count but capped at 16000 dots.
				quadRendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(TerrainModifiersManager.instance.debugLOSTint, Mathf.Min(length, 16000), "DEBUG_ENEMY_LOS", string.Empty, false);
				
				FowEnable = MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow;
			}
		}

		/// <summary>
		/// Stops the worker first, so fowRenderer is no longer being updated off-thread when
		/// OnDestroy runs on it below.
		/// </summary>
		public override void Destroy()
		{
			StopAllThreads();

			threadUpdateFOW = null;
			
			if (fowRenderer != null)
			{
				fowRenderer.OnDestroy();
				fowRenderer = null;
			}
			
			if (losRenderer != null)
			{
				losRenderer.OnDestroy();
				losRenderer = null;
			}
			
			// Destroys every unit in aliveAndDeads, dead ones included, before the singleton base
			// teardown.
			for (int i = 0; i < aliveAndDeadsCount; i++)
			{
				aliveAndDeads[i].Destroy();
			}

			base.Destroy();
		}

		/// <summary>
		/// Sets the quit flag and then wakes the worker so it can leave its loop. Join is retried
		/// in 100 ms slices with a warning each time, so this blocks until the thread ends.
		/// </summary>
		private void StopAllThreads()
		{
			quitThreads = true;

			if (threadUpdateFOW != null)
			{
				updateFOWStartEvent.Set();

				try
				{
					// Join returns false only on timeout, so each warning marks another 100 ms
					// spent waiting.
					while (!threadUpdateFOW.Join(100))
					{
						Debug.LogWarning("UnitManager.StopAllThreads: UpdateFOW thread not finished. Continue waiting");
					}
				}
				catch (Exception e)
				{
					Debug.LogError("UpdateFOW.Join: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Worker loop: one fowRenderer.Update per start signal, then a finish signal. A quit
		/// request arriving while it waits is seen at the next loop check after the wake-up.
		/// </summary>
		private void UpdateFOW()
		{
			updateFOWStartEvent.WaitOne();

			while (!quitThreads)
			{
				// Exceptions are logged and swallowed so the finish event below is still set.
				// Without that, the main thread's wait in Update would never end.
				try
				{
					fowRenderer.Update(RuntimeVars.deltaRealTime);
				}
				catch (Exception e)
				{
					Debug.Log("Exception in thread: " + e);
				}

				updateFOWFinishEvent.Set();
				updateFOWStartEvent.WaitOne();
			}
			
			Debug.Log("UpdateFOW thread is over");
		}

		/// <summary>
		/// Per-frame pipeline. The order matters: units start the frame, visibility and neighbour
		/// flags refresh, melee is paired and damaged, planners run, units apply the frame, and
		/// queued actions execute. Rendering overlaps the fog-of-war worker.
		/// </summary>
		private void Update()
		{
			int i;
			// StartFrame runs over every live unit before any system below reads unit state.
			for (i = unitsCount - 1; i >= 0; --i)
			{
				units[i].StartFrame();
			}

			// The LOS highlight is dropped as soon as the highlighted unit is no longer selected.
			if (lastSelectedUnit != null && !lastSelectedUnit.Selected)
			{
				ClearUnitLos();
			}

			if (BattleUIController.instance.windowsController.CurrentWindow == null)
			{
				CameraController.instance.ManualUpdate(BattleUIController.instance.IsInputLocked);
			}
			
			TreesManager.instance.UpdateMaterial();

			var deltaTime = RuntimeVars.deltaTime;

			// false: the LOS tables are rebuilt only when the interval has elapsed, but the
			// neighbour and visibility passes inside UpdateColliders run every frame.
			UpdateColliders(false);

			UpdateUnitsStats();

			MapPoint.Manager<MapPoint.ObjectivesManager, MapPoint.ObjectivePoint, MapPoint.ObjectiveData>.instance.Update();

			SoundSystem.instance.Update(units, unitsCount);

			// Melee flags and dot pairing are settled here, before the planner and unit frame
			// application read MeleeCombat.
			UpdateMeleeStates();

			// A zero deltaTime means the game is paused, so AI planning is skipped.
			if (deltaTime > 0)
			{
				Planner.instance.Update(deltaTime);
			}

			FortificationsManager.instance.ApplyDamage();

			for (i = unitsCount - 1; i >= 0; --i)
			{
				units[i].ApplyFrame();
			}

			// Actions queued during planning run only after every unit has applied its frame.
			ExecuteDelayedActions();

			for (i = unitsCount - 1; i >= 0; --i)
			{
				units[i].CheckGlobalActions();
			}
			
			UnitModel unit;
			for (i = 0; i < unitsCount; ++i)
			{
				unit = units[i];
				unit.UpdateModifiers(false);
			}

			if (deltaTime > 0)
			{
				CommanderManager.instance.Update(deltaTime);
				CommanderPlanner.instance.Update(deltaTime);
			}
			
			for (i = 0; i < unitsCount; ++i)
			{
				units[i].UpdateModifiersThreadSafe(deltaTime);
			}
			
			// Wakes the fog-of-war worker. It runs while sprites, HUD and renderers update below,
			// and the main thread waits for it further down before recolouring.
			if (TerrainModifiersManager.instance.los != null && RuntimeVars.deltaTime > 0)
			{
				updateFOWStartEvent.Set();
			}

			int count = aliveAndDeadsCount;

			for (int j = 0; j < count; ++j)
			{
				UnitModel unitModel = aliveAndDeads[j];

				unitModel.UpdateSprites();
				unitModel.UpdateHUD();
			}

			// The selected-unit highlight is animated only while its deadline lies ahead. While
			// paused the deadline moves forward by real time instead, so pausing does not use up
			// the highlight.
			if (TerrainModifiersManager.instance.los != null)
			{
				if (RuntimeVars.timeScale > 0)
				{
					if (highlightUnitLosTime > RuntimeVars.realtimeSinceStartup && MonoBehaviourSingleton<PlayerPreferences>.instance.enableLos)
					{
						losRenderer.Update(RuntimeVars.deltaRealTime);
						losRenderer.UpdateColor();
					}
				}
				else
				{
					highlightUnitLosTime += RuntimeVars.deltaRealTime;
				}
			}

			FortificationsManager.instance.Update();
			DeadDotsRenderer.instance.Update();

			RenderManager<TexturedDots>.instance.Update();
			RenderManager<UnitSprites>.instance.Update();
			RenderManager<TreeBillboard>.instance.Update();
			RenderManager<BordersRenderer>.instance.Update();
			TrailsRenderer.instance.Update();

			var _count = unitsCount;
			for (var j = 0; j < _count; ++j)
			{
				UnitModel unitModel = units[j];
				unitModel.view.UpdateAttackEffects();
			}

			EffectsRenderer.instance.Update();

			if (TerrainModifiersManager.instance.los != null && MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow && RuntimeVars.deltaTime > 0)
			{
				// Waits for the worker in 32 ms slices, logging each timeout, then recolours on
				// the main thread once the worker's update has finished.
				while (!updateFOWFinishEvent.WaitOne(32))
				{
					Debug.LogWarning("UpdateFOW thread is hang");
				}

				fowRenderer.UpdateColor();
			}

			// Debug view: draws the LOS of units the player has selected.
			if (TerrainModifiersManager.instance.los != null && MonoBehaviourSingleton<PlayerPreferences>.instance.debugLOS)
			{
				for (int j = 0; j < _count; ++j)
				{
					UnitModel unitModel = units[j];

					if (GameInputController.instance.IsSelectedByPlayer(unitModel))
					{
						unitModel.RenderLOS();
					}
				}
			}

			LOS los = TerrainModifiersManager.instance.los;

			// Debug view: one dot per cell seen by the non-player side, placed at the cell centre.
			// For example, with levelWidth 128, index 130 is column 2 and row 1, so x = 2.5 *
			// sizeScale + levelBoundsMinX.
			if (los != null && MonoBehaviourSingleton<PlayerPreferences>.instance.debugEnemyLOS)
			{
				bool[] table = losAITable;
				int index = 0;
				
				foreach (bool b in table)
				{
					if (b)
					{
						TexturedDots quadRenderer = RenderManager<TexturedDots>.instance.AllocateRender(quadRendererKey, 1);
						Vector3 pos = new Vector3((index % los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinX, 0, (index / los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinY);
						
						TerrainController.instance.AdjustHeight(ref pos, 0);
						
						// Lifts the dot 20 units above the terrain height so it is not hidden in
						// the ground.
						pos.y += 20f;
                              
						quadRenderer.AddDot(ref pos, quadParams);
					}
					
					++index;
				}
			}

			// Reinforcements and mission logic advance only while the current mission is active.
			if (BattleLogic.instance.missionManager.CurrentMission.Active)
			{
				ReinforcementsController.instance.Update();
				BattleLogic.instance.missionManager.ManualUpdate();
			}
		}

		/// <summary>
		/// Runs every queued planner action once: valid ones execute, invalid ones are released.
		/// The loop reads Count on each pass, so actions appended during Execute are also processed
		/// before the list is cleared.
		/// </summary>
		private void ExecuteDelayedActions()
		{
			if (plannerActions.Count > 0)
			{
				for (int index = 0; index < plannerActions.Count; ++index)
				{
					IPlannerAction plannerAction = plannerActions[index];

					if (plannerAction.IsValid)
					{
						plannerAction.Execute();
					}
					else
					{
						plannerAction.Release();
					}
				}

				plannerActions.Clear();
			}
		}

		/// <summary>
		/// The fog renderer is built over losTable, which UpdateLOSTables fills and then passes on
		/// through UpdateLos.
		/// </summary>
		private void InitFogOfWar()
		{
			fowRenderer = new FOWRenderer(TerrainModifiersManager.instance.losTint, TerrainModifiersManager.instance.terrainFOWLerpFactor, 1, losTable);
		}

		/// <summary>
		/// Marks every cell of the individual table as seen and fades the highlight out. The
		/// deadline is set losTime plus one second ahead so Update keeps animating the fade.
		/// </summary>
		public void ClearUnitLos()
		{
			lastSelectedUnit = null;
			
			highlightUnitLosTime = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.losTime + 1.0f;
			
			for (int losTableLength = individualLosTable.Length, index = 0; index < losTableLength; ++index)
			{
				individualLosTable[index] = true;
			}
			
			// losRenderer exists only when enableLos was on at level start, and this check uses
			// the same preference.
			if (MonoBehaviourSingleton<PlayerPreferences>.instance.enableLos)
			{
				losRenderer.UpdateLos(individualLosTable);
				losRenderer.Update();
				losRenderer.FadeOut();
			}
		}

		/// <summary>
		/// Rebuilds individualLosTable from one unit's view: all cells are cleared, then every cell
		/// listed as visible from the unit's LOS grids is marked if its centre is within
		/// spottingRange of the unit.
		/// </summary>
		public void HighlightUnitLos(UnitModel unit)
		{
			if (!MonoBehaviourSingleton<PlayerPreferences>.instance.enableLos)
			{
				return;
			}
			
			if (unit == null)
			{
				return;
			}
			
			lastSelectedUnit = unit;

			highlightUnitLosTime = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.losTime + 1.0f;

			LOS los = TerrainModifiersManager.instance.los;

			for (int losTableLength = individualLosTable.Length, index = 0; index < losTableLength; ++index)
			{
				individualLosTable[index] = false;
			}

			float spottedRange = unit.spottingRange;
			
			for (int o = 0; o < unit.losGridsCount; ++o)
			{
				UnitModel.LOSGrid losGrid = unit.losGrids[o];

				ushort[] array = los.data[losGrid.index].visibleIndexes;

				for (int losTableLength = array.Length, index = 0; index < losTableLength; ++index)
				{
					int num2 = array[index];

					Vector3 vector;
					// Cell centre from a packed index. For example, with levelWidth 100 and
					// sizeScale 10, index 205 is column 5 and row 2, so x = 5.5 * 10 +
					// levelBoundsMinX and z = 2.5 * 10 + levelBoundsMinY.
					vector.x = (num2 % los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinX;
					vector.z = (num2 / los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinY;

					float xDiff = vector.x - unit.position.x;
					float zDiff = vector.z - unit.position.z;

					// Compares squared distances, which avoids a square root for each cell.
					if (xDiff * xDiff + zDiff * zDiff < spottedRange * spottedRange)
					{
						individualLosTable[num2] = true;
					}
				}
			}
			
			losRenderer.UpdateLos(individualLosTable);
			losRenderer.Update();
			losRenderer.FadeOut();
		}

		/// <summary>
		/// Creates the highlight renderer only when the LOS preference is on. FadeOut followed by a
		/// large Update step starts it fully faded.
		/// </summary>
		private void InitLos()
		{
			if (MonoBehaviourSingleton<PlayerPreferences>.instance.enableLos)
			{
				losRenderer = new FOWRenderer(TerrainModifiersManager.instance.losOccludersTint, MonoBehaviourSingleton<UnitPreference>.instance.losTime, SavedConfigManager.currentOptions.LOSBrightness, individualLosTable);
				losRenderer.FadeOut();
				losRenderer.Update(10);
				losRenderer.UpdateColor();
			}
		}

		/// <summary>
		/// Kills from the end of the array so no swap is needed. Each KillUnitImmediate lowers
		/// unitsCount by one, so the loop ends when the array is empty.
		/// </summary>
		public void KillUnits()
		{
			while (unitsCount > 0)
			{
				KillUnitImmediate(units[unitsCount - 1]);
			}
		}

		/// <summary>
		/// Rebuilds both side tables from every unit's LOS grids and boost points, then derives
		/// each unit's VisibleToLOS flag from the opposing side's table.
		/// </summary>
		private void UpdateLOSTables()
		{
			// The tables stay null until StartLevel runs on a level with LOS data.
			if (losTable == null)
			{
				return;
			}

			LOS los = TerrainModifiersManager.instance.los;

			// Without LOS data every live unit counts as visible.
			if (los == null)
			{
				for (int unitsCountLeft = unitsCount, unitIndex = 0; unitIndex < unitsCountLeft; ++unitIndex)
				{
					units[unitIndex].flags[(int)EUnitState.VisibleToLOS] = true;
				}

				return;
			}

			int los1LevelArea = los.levelWidth * los.levelHeight;

			for (int tableIndex = 0; tableIndex < los1LevelArea; ++tableIndex)
			{
				losTable[tableIndex] = false;
				losAITable[tableIndex] = false;
			}

			// Boost points mark their cells before the units do, and units only ever add cells.
			MapPoint.Manager<MapPoint.BoostManager, MapPoint.BoostPoint, MapPoint.BoostData>.instance.UpdateLos(RuntimeVars.playerSide, losTable, losAITable);

			for (int unitsCountLeft = unitsCount, unitIndex = 0; unitIndex < unitsCountLeft; ++unitIndex)
			{
				UnitModel unitModel = units[unitIndex];
				
				if (!unitModel.IsValid)
				{
					continue;
				}
				
				Vector3 position = unitModel.Position;
				float modelPositionX = position.x;
				position = unitModel.Position;
				float modelPositionZ = position.z;

				// Player-side units fill losTable and every other side fills losAITable.
				bool[] array = RuntimeVars.playerSide == unitModel.side ? losTable : losAITable;
				int numberOfGrids = unitModel.losGridsCount;
				float spottedRange = unitModel.spottingRange;

				for (int gridIndex = 0; gridIndex < numberOfGrids; ++gridIndex)
				{
					UnitModel.LOSGrid losGrid = units[unitIndex].losGrids[gridIndex];

					losGrid.visibleToEnemy = false;

					ushort[] array2 = los.data[losGrid.index].visibleIndexes;

					for (int losTableLength = array2.Length, index = 0; index < losTableLength; ++index)
					{
						ushort num2 = array2[index];

						float cellPositionX = (num2 % los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinX;
						float cellPositionZ = (num2 / los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinY;

						float xDiff = cellPositionX - modelPositionX;
						float zDiff = cellPositionZ - modelPositionZ;

						// A cell listed by the grid as visible is marked only if its centre is
						// also within the unit's spotting range.
						if (xDiff * xDiff + zDiff * zDiff < spottedRange * spottedRange)
						{
							array[num2] = true;
						}
					}
				}
			}

			FortificationsManager.instance.UpdateVisibility(losTable, losAITable);

			// For either player side, the first argument is the table filled by North units and
			// the second is the other table.
			MapPoint.Manager.UpdateVisibility(RuntimeVars.playerSide != ESide.North ? losAITable : losTable, RuntimeVars.playerSide == ESide.North ? losAITable : losTable);

			for (int unitsCountLeft = unitsCount, unitIndex = 0; unitIndex < unitsCountLeft; ++unitIndex)
			{
				UnitModel unitModel = units[unitIndex];
				
				if (!unitModel.IsValid)
				{
					continue;
				}
				
				// A unit's visibility is read from the table of the side opposing it.
				bool[] array = unitModel.side == RuntimeVars.playerSide ? losAITable : losTable;
				int numberOfGrids = unitModel.losGridsCount;

				bool isModelVisible = false;

				for (int gridIndex = 0; gridIndex < numberOfGrids; ++gridIndex)
				{
					int cellIndex = unitModel.losGrids[gridIndex].index;
					int cellXIndex = cellIndex % los.levelWidth;
					int cellYIndex = cellIndex / los.levelWidth;

					// The 3x3 neighbourhood is clamped at the grid edges, so an edge cell's own
					// row or column can stand in for a missing neighbour and be counted twice.
					int xMinus = cellXIndex - 1;

					if (xMinus < 0)
					{
						xMinus = 0;
					}

					int yMinus = cellYIndex - 1;

					if (yMinus < 0)
					{
						yMinus = 0;
					}

					int xPlus = cellXIndex + 1;

					if (xPlus >= los.levelWidth)
					{
						xPlus = los.levelWidth - 1;
					}

					int yPlus = cellYIndex + 1;

					if (yPlus >= los.levelHeight)
					{
						yPlus = los.levelHeight - 1;
					}

					int cell00 = xMinus + los.levelWidth * yMinus;
					int cell10 = cellXIndex + los.levelWidth * yMinus;
					int cell20 = xPlus + los.levelWidth * yMinus;
					int cell01 = xMinus + los.levelWidth * cellYIndex;
					int cell11 = cellXIndex + los.levelWidth * cellYIndex;
					int cell21 = xPlus + los.levelWidth * cellYIndex;
					int cell02 = xMinus + los.levelWidth * yPlus;
					int cell12 = cellXIndex + los.levelWidth * yPlus;
					int cell22 = xPlus + los.levelWidth * yPlus;

					// Weighted 3x3 sample: the centre weighs 1, edges about 0.146 and corners
					// about 0.104. Every weight exceeds the 0.1 threshold below, so any single
					// seen cell among the nine makes this grid visible; a lone seen corner gives
					// 0.1037.
					unitModel.losGrids[gridIndex].visFact00 = !array[cell00] ? 0f : 0.10373445f;
					unitModel.losGrids[gridIndex].visFact10 = !array[cell10] ? 0f : 0.14626557f;
					unitModel.losGrids[gridIndex].visFact20 = !array[cell20] ? 0f : 0.10373445f;
					unitModel.losGrids[gridIndex].visFact01 = !array[cell01] ? 0f : 0.14626557f;
					unitModel.losGrids[gridIndex].visFact11 = !array[cell11] ? 0f : 1;
					unitModel.losGrids[gridIndex].visFact21 = !array[cell21] ? 0f : 0.14626557f;
					unitModel.losGrids[gridIndex].visFact02 = !array[cell02] ? 0f : 0.10373445f;
					unitModel.losGrids[gridIndex].visFact12 = !array[cell12] ? 0f : 0.14626557f;
					unitModel.losGrids[gridIndex].visFact22 = !array[cell22] ? 0f : 0.10373445f;

					float num11 = unitModel.losGrids[gridIndex].visFact00 +
								  unitModel.losGrids[gridIndex].visFact10 +
								  unitModel.losGrids[gridIndex].visFact20 +
								  unitModel.losGrids[gridIndex].visFact01 +
								  unitModel.losGrids[gridIndex].visFact11 +
								  unitModel.losGrids[gridIndex].visFact21 +
								  unitModel.losGrids[gridIndex].visFact02 +
								  unitModel.losGrids[gridIndex].visFact12 +
								  unitModel.losGrids[gridIndex].visFact22;

					bool visibleToEnemy = num11 > 0.1f;

					unitModel.losGrids[gridIndex].visibleToEnemy = visibleToEnemy;

					isModelVisible |= visibleToEnemy;
				}

				// The spot notification fires only for non-player units, and only on the frame
				// they go from hidden to visible.
				if (unitModel.side != RuntimeVars.playerSide)
				{
					if (isModelVisible && !unitModel.flags[(int)EUnitState.VisibleToLOS])
					{
						unitModel.SendBattleHudMessage("ShowSpotNotification");
					}
				}

				// A change in visibility marks the collider dirty, which makes UpdateColliders
				// recompute every pair involving this unit.
				unitModel.isColliderDirty |= unitModel.flags[(int)EUnitState.VisibleToLOS] != isModelVisible;
				unitModel.flags[(int)EUnitState.VisibleToLOS] = isModelVisible;
			}

			// Hands the refreshed player table to the fog renderer; the worker thread draws it on
			// its next update.
			if (MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow)
			{
				fowRenderer.UpdateLos(losTable);
			}
		}

		/// <summary>
		/// Starts the stat clock at the mission's current time and forces a full visibility and
		/// collider rebuild.
		/// </summary>
		private void OnMissionStart()
		{
			statsUpdateTime = BattleLogic.instance.missionManager.TimeSinceMissionStart;
			UpdateColliders(true);
		}

		/// <summary>
		/// Advances stats in steps longer than one second. For example, if the last update was at
		/// 10.0 and the time is now 11.3, every unit gets UpdateStat(1.3) and the clock moves to
		/// 11.3.
		/// </summary>
		private void UpdateUnitsStats()
		{
			float timeSinceMissionStart = BattleLogic.instance.missionManager.TimeSinceMissionStart;
			float statUpdate = timeSinceMissionStart - statsUpdateTime;

			if (statUpdate > 1.0f)
			{
				for (var index = 0; index < unitsCount; ++index)
				{
					units[index].UpdateStat(statUpdate);
				}

				MapPoint.Manager<MapPoint.SupplyManager, MapPoint.SupplyPoint, MapPoint.SupplyData>.instance.UpdateStat(statUpdate);
				
				statsUpdateTime = timeSinceMissionStart;
			}
		}

		/// <summary>
		/// Refreshes visibility, neighbour records and their range flags, then the derived
		/// proximity, visibility, melee-symmetry and surrender states. forceUpdate also rebuilds
		/// the LOS tables outside the timed interval.
		/// </summary>
		public void UpdateColliders(bool forceUpdate)
		{
			if (forceUpdate || collidersUpdateTime <= RuntimeVars.time)
			{
				UpdateLOSTables();
				MapPoint.Manager.UpdateColliders();

				collidersUpdateTime = RuntimeVars.time + FixedTimeStamp;
			}

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unit = units[index];

				// Visibility history shifts one step per call: VisibleToEnemyLastFrame gets the
				// previous VisibleToEnemy, which gets the current VisibleToLOS. VisibleToEnemy can
				// be overwritten further down with the delayed-hide result.
				unit.flags[(int)EUnitState.VisibleToEnemyLastFrame] = unit.flags[(int)EUnitState.VisibleToEnemy];
				unit.flags[(int)EUnitState.VisibleToEnemy] = unit.flags[(int)EUnitState.VisibleToLOS];

				// Melee dot claims are released here; UpdateCollidersInternal marks them again for
				// each pair still in contact.
				for (int dotIndex = 0; dotIndex < unit.meleeDotsCount; ++dotIndex)
				{
					unit.meleeDots[dotIndex].inMelee = false;
				}

				unit.meleeDotsCount = 0;
				unit.NearGeneral = null;
			}

			// Pairwise pass over every ordered pair of live units, so each direction of a pair
			// keeps its own neighbour record.
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unitModel = units[index];

				// Removed, out-of-bounds or Shutter units keep their old neighbour records this
				// frame.
				if (unitModel.index == InvalidUnitIndex || !unitModel.inBounds || unitModel.flags[(int)EUnitState.Shutter])
				{
					continue;
				}

				for (int i = 0; i < unitsCount; ++i)
				{
					if (index == i)
					{
						continue;
					}

					UnitModel neighborModel = units[i];

					// Enemies are tracked only while visible to their enemy, unless this unit's
					// collider is dirty. Otherwise the record is dropped.
					if (unitModel.side == neighborModel.side || neighborModel.flags[(int)EUnitState.VisibleToEnemy] || unitModel.isColliderDirty)
					{
						if (neighborModel.IsValid)
						{
							int neighborIndex = -1;

							for (int j = 0; j < unitModel.neighborsCount; ++j)
							{
								if (unitModel.neighbors[j].unit.id == neighborModel.id)
								{
									neighborIndex = j;

									break;
								}
							}

							// A pair is recomputed when either unit's collider changed or the
							// neighbour is this unit's target.
							bool isColliderDirty = unitModel.isColliderDirty | neighborModel.isColliderDirty | unitModel.target == neighborModel;
							bool isTransformDirty = unitModel.isTransformDirty | neighborModel.isTransformDirty;

							if (neighborIndex >= 0)
							{
								// Transform-dirty is kept on the record until a recompute clears
								// it in UpdateCollidersInternal.
								isTransformDirty |= unitModel.neighbors[neighborIndex].isTransformDirty;

								unitModel.neighbors[neighborIndex].isTransformDirty |= isTransformDirty;
							}

							if (!isColliderDirty)
							{
								RotatedRect rect = unitModel.rect;
								RotatedRect neighborRect = neighborModel.rect;

								float xDiff = rect.center.x - neighborRect.center.x;
								float zDiff = rect.center.y - neighborRect.center.y;

								// Half the sum of both rectangles' sides. For example, sizes 40x10
								// and 30x10 give 45: an enemy within 45 is recomputed every frame,
								// and any tracked pair within 135 (three times, since the square
								// is scaled by 9) is recomputed once its record has expired.
								float maxDistance = (rect.size.x + rect.size.y + neighborRect.size.x + neighborRect.size.y) * 0.5f;

								float sqrDistance = xDiff * xDiff + zDiff * zDiff;

								if (unitModel.side != neighborModel.side)
								{
									isColliderDirty = sqrDistance < maxDistance * maxDistance;
								}

								if (!isColliderDirty && neighborIndex >= 0 && sqrDistance < maxDistance * maxDistance * 9.0f && unitModel.neighbors[neighborIndex].lastUpdateTime < RuntimeVars.time)
								{
									isColliderDirty = true;
								}
							}

							if (isColliderDirty)
							{
								UpdateCollidersInternal(unitModel, neighborModel, neighborIndex);
							}
						}
						else
						{
							unitModel.RemoveNeighbor(neighborModel.id);
						}
					}
					else
					{
						unitModel.RemoveNeighbor(neighborModel.id);
					}
				}
			}
			
			// All collider calculations has finished, do all lazy consuming stuff
			for (var index = 0; index < unitsCount; index++)
			{
				units[index].AfterCollidersUpdate();
			}

			for (var index = 0; index < unitsCount; index++)
			{
				units[index].RecalcSkills();
			}

			// IsEnemyNear is set when a valid, LOS-visible enemy record lies closer than
			// nearEnemyDist.
			for (var index = 0; index < unitsCount; index++)
			{
				UnitModel unitModel = units[index];

				int neighborsCount = unitModel.neighborsCount;
				Neighbor[] neighborsBuffer = unitModel.neighbors;

				unitModel.flags[(int)EUnitState.IsEnemyNear] = false;

				for (int j = 0; j < neighborsCount; ++j)
				{
					Neighbor neighbor = neighborsBuffer[j];

					if (neighbor.isEnemy && neighbor.unit.IsValid && neighbor.unit.flags[(int)EUnitState.VisibleToLOS])
					{
						unitModel.flags[(int)EUnitState.IsEnemyNear] |= neighbor.minDistance < MonoBehaviourSingleton<UnitPreference>.instance.nearEnemyDist;
					}
				}
			}

			// Resolves final visibility. A unit is visible when some enemy holds a non-delayed
			// spotting record on it; if only delayed records exist, it stays visible through
			// delayedHide for now.
			for (int index1 = 0; index1 < unitsCount; ++index1)
			{
				UnitModel unit1 = units[index1];

				bool isVisible = false;
				bool delayedHide = false;

				// Units that are invalid or outside every enemy-seen cell are dropped from all
				// enemy neighbour lists.
				if (!unit1.IsValid || !unit1.flags[(int)EUnitState.VisibleToLOS])
				{
					for (int index2 = 0; index2 < unitsCount; ++index2)
					{
						if (units[index2].side == unit1.side)
						{
							continue;
						}

						units[index2].RemoveNeighbor(unit1.id);
					}
				}
				else
				{
					for (int index2 = 0; index2 < unitsCount; ++index2)
					{
						UnitModel unit2 = units[index2];

						if (unit2.side == unit1.side || !unit2.IsValid)
						{
							continue;
						}

						int neighborsCount = unit2.neighborsCount;
						Neighbor[] neighborsBuffer = unit2.neighbors;

						uint unit1Id = unit1.id;
						for (int j = 0; j < neighborsCount; ++j)
						{
							Neighbor neighbor = neighborsBuffer[j];

							if (neighbor.unit.id == unit1Id && (neighbor.inRangeArea & ERange.InSpottingArea) != 0)
							{
								if (neighbor.isHidingDelayed)
								{
									delayedHide = true;
								}
								else
								{
									isVisible = true;
									delayedHide = false;

									break;
								}
							}
						}

						if (isVisible)
						{
							break;
						}
					}

					unit1.flags[(int)EUnitState.VisibleToAI] = false;

					if (AdvicerManager.instance != null)
					{
						AdvicerManager.instance.IsVisible(unit1);
					}

					// Unspotted units that no boost point sees lose enemy visibility unless
					// delayed. Units targeting them drop the target, and player-side units also
					// clear the order arrow.
					if (!isVisible && !MapPoint.Manager<MapPoint.BoostManager, MapPoint.BoostPoint, MapPoint.BoostData>.instance.IsVisible(unit1))
					{
						unit1.flags[(int)EUnitState.VisibleToEnemy] = delayedHide;
						unit1.flags[(int)EUnitState.VisibleToAI] = delayedHide;

						for (int index2 = 0; index2 < unitsCount; ++index2)
						{
							UnitModel unit2 = units[index2];

							if (unit2.side == RuntimeVars.playerSide && unit2.target != null && unit2.target.id == unit1.id)
							{
								unit2.CleanupArrow();
							}

							if (unit2.target != null && unit2.target.id == unit1.id)
							{
								unit2.Target = null;
							}
						}

						// Only fully hidden units are dropped from enemy lists; delayed ones keep
						// their records so the delay can run out.
						if (!delayedHide)
						{
							for (int index2 = 0; index2 < unitsCount; ++index2)
							{
								if (units[index2].side == unit1.side)
								{
									continue;
								}

								units[index2].RemoveNeighbor(unit1.id);
							}
						}

						for (int o = unit1.losGridsCount, index2 = 0; index2 < o; ++index2)
						{
							unit1.losGrids[index2].visibleToEnemy = false;
						}
					}

					// invisibleTime holds the moment VisibleToEnemy went from true to false and is
					// zero otherwise.
					if (!unit1.flags[(int)EUnitState.VisibleToEnemy] && unit1.flags[(int)EUnitState.VisibleToEnemyLastFrame])
					{
						unit1.invisibleTime = RuntimeVars.time;
					}
					else
					{
						unit1.invisibleTime = 0;
					}
				}
			}

			// Keeps melee contact mutual: a unit's melee flag on a neighbour is cleared unless
			// that neighbour also records melee with the unit.
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unitModel1 = units[index];

				if (!unitModel1.IsValid)
				{
					continue;
				}

				for (int j = unitModel1.neighborsCount, i = 0; i < j; ++i)
				{
					Neighbor neighbor = unitModel1.neighbors[i];

					if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) != 0)
					{
						int neighborNeighborsCount = neighbor.unit.neighborsCount;
						Neighbor[] neighborNeighbors = neighbor.unit.neighbors;

						bool flag = false;

						for (int k = 0; k < neighborNeighborsCount; ++k)
						{
							Neighbor neighborNeighbor = neighborNeighbors[k];

							if (neighborNeighbor.unit.id == unitModel1.id && (neighborNeighbor.inRangeArea & ERange.InMeleeAttackArea) != 0)
							{
								flag = true;

								break;
							}
						}

						if (!flag)
						{
							neighbor.inRangeArea &= ~ERange.InMeleeAttackArea;
						}
					}
				}
			}

			// A retreating unit is asked to surrender when it is in melee only with enemies that
			// are neither retreating nor in Shutter state. A friendly unit in contact cancels
			// this, and the request is throttled to one every 2 seconds per record.
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unit = units[index];

				if (!unit.IsValid || !unit.flags[(int)EUnitState.Retreating])
				{
					continue;
				}

				int neighborsCount = unit.neighborsCount;
				Neighbor[] neighbors = unit.neighbors;

				bool flag = false;

				Neighbor neighborThatCanCapture = null;

				for (int k = 0; k < neighborsCount; ++k)
				{
					Neighbor neighbor = neighbors[k];

					if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) != 0 && !neighbor.unit.flags[(int)EUnitState.Retreating] && !neighbor.unit.flags[(int)EUnitState.Shutter])
					{
						if (!neighbor.isEnemy)
						{
							neighborThatCanCapture = null;
							flag = false;

							break;
						}

						neighborThatCanCapture = neighbor;
						flag = true;
					}
				}

				if (flag && neighborThatCanCapture.lastMeleeTime < RuntimeVars.time)
				{
					neighborThatCanCapture.lastMeleeTime = RuntimeVars.time + 2.0f;

					unit.AskToSurrenderMelee(neighborThatCanCapture.unit);
				}
			}
		}

		/// <summary>
		/// Appends to both arrays and gives the unit its slot index. Neighbour records start empty.
		/// </summary>
		private void Add(UnitModel unit)
		{
			unit.index = unitsCount;
			unit.neighborsCount = 0;

			units[unitsCount++] = unit;
			aliveAndDeads[aliveAndDeadsCount++] = unit;
		}

		/// <summary>
		/// Swap-removes from the live array. For example, with [A,B,C], killing A moves C to slot 0
		/// with index 0, clears slot 2 and gives A index 255. Neighbour records and targets
		/// pointing at the unit are then cleared, and the unit stays in aliveAndDeads.
		/// </summary>
		public void KillUnitImmediate(UnitModel unit)
		{
			CommanderManager.instance.RemoveUnit(unit);

			if (unit.index != --unitsCount)
			{
				units[unit.index] = units[unitsCount];
				units[unit.index].index = unit.index;
			}

			units[unitsCount] = null;
			unit.index = InvalidUnitIndex;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel u = units[index];

				u.RemoveNeighbor(unit.id);

				if (u.target == unit)
				{
					u.Target = null;
					// A target cleared this way also drops its user-set flag, so the unit may pick
					// a new target.
					u.SetState(EUnitState.TargetSetByUser, false);
				}
			}

			unit.Kill();

			if (OnUnitKilled != null)
			{
				OnUnitKilled(unit);
			}
		}

		/// <summary>
		/// Kills the unit first if it is alive, then swap-removes it from aliveAndDeads, destroys
		/// it and raises OnUnitRemoved. If the unit is not in that array, only the kill happens.
		/// </summary>
		public void RemoveUnitImmediate(UnitModel unit)
		{
			if (unit.IsAlive)
			{
				KillUnitImmediate(unit);
			}

			for (int index = 0; index < aliveAndDeadsCount; ++index)
			{
				if (aliveAndDeads[index] == unit)
				{
					if (--aliveAndDeadsCount != index)
					{
						aliveAndDeads[index] = aliveAndDeads[aliveAndDeadsCount];
					}

					aliveAndDeads[aliveAndDeadsCount] = null;

					unit.Destroy();

					if (OnUnitRemoved != null)
					{
						OnUnitRemoved(unit);
					}

					return;
				}
			}
		}

		/// <summary>
		/// Recomputes a single pair on demand, applying the same side and visibility rule as the
		/// periodic pass but without its dirty and distance shortcuts.
		/// </summary>
		public void UpdateColliders(UnitModel unit, UnitModel neighborUnit)
		{
			if (unit != null && neighborUnit != null)
			{
				if (unit.side == neighborUnit.side || neighborUnit.flags[(int)EUnitState.VisibleToEnemy])
				{
					if (unit.IsValid && neighborUnit.IsValid)
					{
						int index = unit.GetNeighborIndex(neighborUnit);

						UpdateCollidersInternal(unit, neighborUnit, index);
					}
				}
			}
		}

		/// <summary>
		/// Recomputes the range-flag mask for one direction of a pair and stores it in unit's
		/// neighbour list, creating or dropping the record as needed. Each flag enters below 0.99
		/// of its range and leaves above 1.05 of it; with a range of 100, it turns on below 99 and
		/// off above 105.
		/// </summary>
		private void UpdateCollidersInternal(UnitModel unit, UnitModel neighborUnit, int neighborIndex)
		{
			Vector3 neighborModelCenter = neighborUnit.bboxCenter;
			neighborModelCenter.y = 0;

			Vector3 unitCenter = unit.bboxCenter;
			unitCenter.y = 0;

			float responseDistanceRange = unit.effectiveRange;
			float threatRange = unit.threatRange;
			float responseRange = unit.responseRange;
			float attackResponseRange = unit.attackResponseRange;
			float fallbackRange = unit.fallbackRange;
			float chargeRange = unit.chargeRange;
			float aiRange = unit.aiRange;
			float stealthRange = neighborUnit.stealthRange;

			float minRange = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.minRange;
			// Spotting range shrinks by the target's stealth but not below minRange. For example,
			// 300 - 120 gives 180, which rises to 200 if minRange is 200.
			float spottingRange = unit.spottingRange - stealthRange;

			if (spottingRange < minRange)
			{
				spottingRange = minRange;
			}

			bool isEnemy = unit.side != neighborUnit.side;

			int neighborsCount = unit.neighborsCount;
			Neighbor[] neighborsBuffer = unit.neighbors;

			// With no record, inRangeArea starts empty, so the code below that reads neighbor
			// under an already-set spotting flag only runs when a record exists.
			Neighbor neighbor = neighborIndex >= 0 ? neighborsBuffer[neighborIndex] : null;

			float distance = Vector3.Distance(unitCenter, neighborModelCenter);
			
			ERange inRangeArea = neighbor == null ? 0 : neighbor.inRangeArea;

			// A general measures from its centre to the other unit's rectangle. Allied units only
			// get the command-area flag; enemies get threat, fallback, response, spotting and
			// melee flags.
			if (unit is GeneralModel)
			{
				// General's circle to Enemy rect dnstance

				var unitPositionV2 = new Vector2(unitCenter.x, unitCenter.z);
				distance = Mathf.Sqrt(RotatedRect.SqrDistancePointRect(ref unitPositionV2, neighborUnit.rect));

				if (!isEnemy)
				{
					// The command radius adds the general's base radius and its skill bonus.
					float responseAndCommandRadiuses = ((GeneralModel) unit).commandRadius + ((GeneralModel) unit).skillData.commandRadius;

					if ((inRangeArea & ERange.InCommandArea) != 0)
					{
						if (distance > responseAndCommandRadiuses * 1.05f)
						{
							inRangeArea &= ~ERange.InCommandArea;
						}
					}
					else
					{
						if (distance < responseAndCommandRadiuses * 0.99f)
						{
							inRangeArea |= ERange.InCommandArea;
						}
					}
				}
				else
				{
					if ((inRangeArea & ERange.InThreatArea) != 0)
					{
						if (distance > threatRange * 1.05f)
						{
							inRangeArea &= ~ERange.InThreatArea;
						}
					}
					else
					{
						if (distance < threatRange * 0.99f)
						{
							inRangeArea |= ERange.InThreatArea;
						}
					}

					if ((inRangeArea & ERange.InFallbackArea) != 0)
					{
						if (distance > fallbackRange * 1.05f)
						{
							inRangeArea &= ~ERange.InFallbackArea;
						}
					}
					else
					{
						if (distance < fallbackRange * 0.99f)
						{
							inRangeArea |= ERange.InFallbackArea;
						}
					}

					if ((inRangeArea & ERange.InResponseArea) != 0)
					{
						if (distance > responseRange * 1.05f)
						{
							inRangeArea &= ~ERange.InResponseArea;
						}
					}
					else
					{
						if (distance < responseRange * 0.99f)
						{
							inRangeArea |= ERange.InResponseArea;
						}
					}
					
					if ((inRangeArea & ERange.InSpottingArea) != 0)
					{
						if (distance > spottingRange * 1.05f)
						{
							// Leaving spotting range is delayed for AI-controlled units until
							// invisibleTime passes. Until then, the record is marked as hiding
							// unless the target has reduced stealth.
							if (RuntimeVars.time > neighbor.invisibleTime || !unit.IsUnderAIControl )
							{
								inRangeArea &= ~ERange.InSpottingArea;

								neighbor.invisibleTime = -1.0f;
								neighbor.isHidingDelayed = false;
							}
							else if (!neighbor.unit.IsReducedStealth)
							{
								neighbor.isHidingDelayed = true;
							}
						}
						else
						{
							// While the target is inside spotting range, the hide deadline keeps
							// moving forward by invisibleDelay.
							neighbor.invisibleTime = RuntimeVars.time + MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.invisibleDelay;
							neighbor.isHidingDelayed = false;
						}
					}
					else
					{
						if (distance < spottingRange * 0.99f)
						{
							inRangeArea |= ERange.InSpottingArea;
						}
					}

					RotatedRect rect = unit.rect;
					RotatedRect neighborUnitRect = neighborUnit.rect;

					float maxDistance = (rect.size.x + rect.size.y + neighborUnitRect.size.x + neighborUnitRect.size.y) * 0.5f;

					// Melee needs both a short distance and overlapping rectangles. Melee also
					// implies spotting.
					bool inMelee = distance < maxDistance && RotatedRect.IsIntersecting(rect.points, neighborUnitRect.points);

					if (inMelee)
					{
						inRangeArea |= ERange.InMeleeAttackArea | ERange.InSpottingArea;
					}
					else
					{
						inRangeArea &= ~ERange.InMeleeAttackArea;
					}
				}

				// With no flags left, the record is swapped past the end and the count shrinks.
				// The Neighbor object stays in the buffer for reuse.
				if (inRangeArea == ERange.None)
				{
					if (neighbor != null)
					{
						if (neighborIndex != --neighborsCount)
						{
							Neighbor tmp = neighborsBuffer[neighborIndex];
							neighborsBuffer[neighborIndex] = neighborsBuffer[neighborsCount];
							neighborsBuffer[neighborsCount] = tmp;
						}

						unit.neighborsCount = neighborsCount;
					}

					return;
				}

				// Reuses the pooled Neighbor object at the first free slot, allocating one only if
				// that slot was never filled.
				if (neighbor == null)
				{
					if (neighborsBuffer[neighborsCount] == null)
					{
						neighborsBuffer[neighborsCount] = new Neighbor();
					}

					neighbor = neighborsBuffer[neighborsCount];

					neighbor.unit = neighborUnit;
					neighbor.mainUnit = unit;
					neighbor.isEnemy = isEnemy;
					neighbor.angleRange = 0.0f;

					++unit.neighborsCount;
				}

				neighbor.minDistance = distance;
				neighbor.responseDistance = distance;
				neighbor.dist = distance;
				neighbor.inRangeArea = inRangeArea;
				// The record counts as fresh for FixedTimeStamp seconds; after that,
				// UpdateColliders recomputes nearby pairs even if nothing is dirty.
				neighbor.lastUpdateTime = RuntimeVars.time + FixedTimeStamp;
				neighbor.isTransformDirty = false;

				return;
			}

			// Object to Object distance
			RotatedRect unitRect = unit.rect;
			RotatedRect neighborRect = neighborUnit.rect;
			// Same half-perimeter bound as in UpdateColliders; it lets the rectangle intersection
			// test be skipped for distant pairs.
			float maxRadii = (unitRect.size.x + unitRect.size.y + neighborRect.size.x + neighborRect.size.y) * 0.5f;

			bool isInMeleeAttackArea = distance < maxRadii && RotatedRect.IsIntersecting(unit.rect.points, neighborUnit.rect.points);

			float minDistance = distance;
			float responseDistance = distance;

			Vector2 closestUnitPointOnRect = unit.PositionV2;
			Vector2 closestNeighborPointOnRect = neighborUnit.PositionV2;

			float dirX = unit.dir.x;
			float dirY = unit.dir.z;

			float rectToOtherRectX = neighborRect.center.x - unitRect.center.x;
			float rectToOtherRectY = neighborRect.center.y - unitRect.center.y;

			// True when the unit's facing and the direction to the neighbour's centre have a
			// negative dot product, meaning the neighbour lies behind the facing line.
			// DistanceToFront receives this.
			bool isDirPointsAtNeighbor = dirX * rectToOtherRectX + dirY * rectToOtherRectY < 0.0f;

			// Overlapping units are at distance zero and always spotted.
			if (isInMeleeAttackArea)
			{
				minDistance = distance = 0.0f;

				inRangeArea |= ERange.InSpottingArea;
			}
			else
			{
				// Front-to-front distances are computed only within 1.5 times the response range
				// plus the size bound; farther pairs keep the centre distance.
				if (distance < responseRange * 1.5f + maxRadii)
				{
					minDistance = RotatedRect.DistanceToFront(unitRect, neighborRect, isDirPointsAtNeighbor, out closestUnitPointOnRect, out closestNeighborPointOnRect);

					responseDistance = RotatedRect.DistanceToRotatedFront(unitRect.center, unit.lineFormationSize, neighborRect);
				}

				if ((inRangeArea & ERange.InSpottingArea) != 0)
				{
					if (minDistance > spottingRange * 1.05f)
					{
						if (RuntimeVars.time > neighbor.invisibleTime || !unit.IsUnderAIControl)
						{
							inRangeArea &= ~ERange.InSpottingArea;

							neighbor.invisibleTime = -1.0f;
							neighbor.isHidingDelayed = false;
						}
						else if (!neighbor.unit.IsReducedStealth)
						{
							neighbor.isHidingDelayed = true;
						}
					}
					else
					{
						neighbor.invisibleTime = RuntimeVars.time + MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.invisibleDelay;
						neighbor.isHidingDelayed = false;
					}
				}
				else
				{
					if (minDistance < spottingRange * 0.99f)
					{
						inRangeArea |= ERange.InSpottingArea;
					}
				}
			}

			float fireAngle = 0.0f;

			EAttackSide meleeAttackSide = neighbor == null ? EAttackSide.AttackedMelee : neighbor.meleeAttackSide;
			float meleeAttackSideTime = 0.0f;

			// Against a surrendered unit, or for one, all combat flags are stripped and only melee
			// contact is recomputed, then the code jumps to the threat check.
			if (unit.kind != EUnitKind.Supply)
			{
				if (unit.flags[(int)EUnitState.Surrendered] || neighborUnit.flags[(int)EUnitState.Surrendered])
				{
					inRangeArea &= ~(ERange.InRangeAttackArea | ERange.InRangeAttackSector | ERange.InResponseArea | ERange.InThreatArea | ERange.InFallbackArea | ERange.InChargeArea | ERange.InAttackResponseArea);

					if (isInMeleeAttackArea)
					{
						inRangeArea |= ERange.InMeleeAttackArea;
					}
					else
					{
						inRangeArea &= ~ERange.InMeleeAttackArea;
					}

					goto Checks;
				}
			}

			// Supply units get only the plain melee-contact flag and none of the dot marking
			// below.
			if (unit.kind == EUnitKind.Supply)
			{
				if (isInMeleeAttackArea)
				{
					inRangeArea |= ERange.InMeleeAttackArea;
				}
				else
				{
					inRangeArea &= ~ERange.InMeleeAttackArea;
				}
			}
			else
			{
				if (isInMeleeAttackArea)
				{
					// Against artillery, up to maximumMeleeGroupingVsArtillery times the guns'
					// alive dots are marked as in melee; for example, a limit of 3 against 4 guns
					// allows 12 dots.
					if (neighborUnit.kind == EUnitKind.Artillery)
					{
						// Infantry attacked artillery in melee, artillery guns can't rotate to counterattack

						Dot[] unitDots = unit.dots;

						int unitDotsCount = unit.aliveDots;

						int maximumMeleeGroupingVsArtillery = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.maximumMeleeGroupingVsArtillery;

						int maxMeleeingDotsCount = maximumMeleeGroupingVsArtillery * neighborUnit.aliveDots;

						for (int index = 0; index < unitDotsCount; ++index)
						{
							Dot dot = unitDots[index];

							if (dot.inMelee)
							{
								continue;
							}

							dot.inMelee = true;
							unit.meleeDots[unit.meleeDotsCount++] = dot;

							if (--maxMeleeingDotsCount <= 0)
							{
								break;
							}
						}
					}
					else
					{
						// All other attacks

						bool isMeleeBySide = unit.flags[(int)EUnitState.Running] || unit.flags[(int)EUnitState.Charging];
						
						float maxRadiusFromCenter = !isMeleeBySide ? unit.appearance.meleeMaxRadiusStanding : unit.appearance.meleeMaxRadiusMoving;

						float meleeCheckRadius = MonoBehaviourSingleton<UnitPreference>.instance.meleeCheckDotsExpandFactor;

						maxRadiusFromCenter *= maxRadiusFromCenter;

						Dot[] unitDots = unit.dots;

						for (int unitDotsCount = unit.aliveDots, cyclesUsed = 0; cyclesUsed < unitDotsCount; ++cyclesUsed)
						{
							Dot dot = unitDots[cyclesUsed];
							
							if (dot.inMelee)
							{
								continue;
							}

							RotatedRect neighborCachedRect = neighborUnit.meleeRect;

							Vector2 dotMeleePos = dot.meleePos;
							
							// If diff greater than meleeCheckRadius then current our dot is not in melee with enemy rect
							float diffX = dotMeleePos.x - unitCenter.x;
							float diffY = dotMeleePos.y - unitCenter.z;

							float dotToModelCenterSqrDistance = diffX * diffX + diffY * diffY;

							// Scales the dot's offset from the centre. For example, a factor of
							// 1.2 moves a dot 10 away out to 12.
							dotMeleePos.x = diffX * meleeCheckRadius + unitCenter.x;
							dotMeleePos.y = diffY * meleeCheckRadius + unitCenter.z;
							
							// Circle area Check. Dots, that far from model center. General will not attack in melee a target rect,
							// if target isn't around it in circle area
							if (dotToModelCenterSqrDistance < maxRadiusFromCenter)
							{
								// Dot in center of target rect in melee => in melee with target rect
								bool isLeftOfLine1 = (dotMeleePos.x - neighborCachedRect.points[1].x) * (neighborCachedRect.points[0].y - neighborCachedRect.points[1].y) - (neighborCachedRect.points[0].x - neighborCachedRect.points[1].x) * (dotMeleePos.y - neighborCachedRect.points[1].y) < 0;
								bool isLeftOfLine2 = (dotMeleePos.x - neighborCachedRect.points[2].x) * (neighborCachedRect.points[1].y - neighborCachedRect.points[2].y) - (neighborCachedRect.points[1].x - neighborCachedRect.points[2].x) * (dotMeleePos.y - neighborCachedRect.points[2].y) < 0;
								bool isLeftOfLine3 = (dotMeleePos.x - neighborCachedRect.points[3].x) * (neighborCachedRect.points[2].y - neighborCachedRect.points[3].y) - (neighborCachedRect.points[2].x - neighborCachedRect.points[3].x) * (dotMeleePos.y - neighborCachedRect.points[3].y) < 0;
								bool isLeftOfLine4 = (dotMeleePos.x - neighborCachedRect.points[0].x) * (neighborCachedRect.points[3].y - neighborCachedRect.points[0].y) - (neighborCachedRect.points[3].x - neighborCachedRect.points[0].x) * (dotMeleePos.y - neighborCachedRect.points[0].y) < 0;

								// The point is inside the rectangle when all four edge cross
								// products share a sign, so either corner winding is accepted.
								if ((isLeftOfLine1 && isLeftOfLine2 && isLeftOfLine3 && isLeftOfLine4) || (!isLeftOfLine1 && !isLeftOfLine2 && !isLeftOfLine3 && !isLeftOfLine4))
								{
									dot.inMelee = true;
									unit.meleeDots[unit.meleeDotsCount++] = dot;
								}
							}
						}
					}

					// The attack side is chosen only when melee starts, from the angle between the
					// two facings: under 45 degrees is rear, under 135 is left flank, otherwise
					// front. Rear and flank also get an expiry time.
					if (unit.meleeDotsCount > 0 && (inRangeArea & ERange.InMeleeAttackArea) == 0)
					{
						float deltaDirAngle = Vector3.Angle(unit.dir, neighborUnit.dir);

						if (deltaDirAngle > 180.0f)
						{
							deltaDirAngle = 360.0f - deltaDirAngle;
						}

						if (deltaDirAngle < 45.0f)
						{
							meleeAttackSide = EAttackSide.AttackedInRear;
							meleeAttackSideTime = RuntimeVars.time + unit.entProps.meleeModifiersDelay;
						}
						else if (deltaDirAngle < 135.0f)
						{
							meleeAttackSide = EAttackSide.AttackedInFlankLeft;
							meleeAttackSideTime = RuntimeVars.time + unit.entProps.meleeModifiersDelay;
						}
						else
						{
							meleeAttackSide = EAttackSide.AttackedInFront;
						}

						if (!neighborUnit.flags[(int)EUnitState.MeleeCombat])
						{
							// Set the meleeStartDirection once for the whole melee time. Formation dot will try to turn from this angle to target angle over some time
							if (deltaDirAngle < 90.0f)
							{
								neighborUnit.meleeStartDirection = neighborUnit.dir.SnapYToZero();
							}
							else
							{
								neighborUnit.meleeStartDirection = -neighborUnit.dir.SnapYToZero();
							}
						}
					}

					// The melee flag follows whether this pair marked any dots.
					if (unit.meleeDotsCount > 0)
					{
						inRangeArea |= ERange.InMeleeAttackArea;
					}
					else
					{
						inRangeArea &= ~ERange.InMeleeAttackArea;
					}
				}
				else
				{
					inRangeArea &= ~ERange.InMeleeAttackArea;
				}
			}

			if ((inRangeArea & ERange.InResponseArea) != 0)
			{
				if (minDistance > responseRange * 1.05f)
				{
					inRangeArea &= ~ERange.InResponseArea;
				}
			}
			else
			{
				if (minDistance < responseRange * 0.99f)
				{
					inRangeArea |= ERange.InResponseArea;
				}
			}
			
			// Fire-sector flags compare the blocked angle with the unit's fire arc and with the
			// target's angular size. The sector turns on when either ratio exceeds its threshold
			// and off only when both fall below 90% of theirs; holding fire swaps in the hold
			// thresholds.
			if (unit.kind != EUnitKind.Supply)
			{
				float fireArcAngle = unit.kind == EUnitKind.Artillery ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryFireArcThreshold : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fireArcThreshold;
				float arcAngleToTarget = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.targetFireArcThreshold;

				if (unit.flags[(int)EUnitState.HoldingFire])
				{
					fireArcAngle = unit.kind == EUnitKind.Artillery ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.holdArtilleryFireArcThreshold : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.holdFireArcThreshold;
					arcAngleToTarget = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.holdTargetFireArcThreshold;
				}

				float attackSectorAngle = UnitUtil.GetAttackSectorAngle(unit, neighborUnit, out float neighborSize);

				float attackSectorPercent = attackSectorAngle / unit.fireArcDegrees;
				float attackSectorRelativePercent = attackSectorAngle / neighborSize;
				
				// InBlocksAttackSector is on whenever the target takes up any positive angle of
				// the sector.
				if ((inRangeArea & ERange.InBlocksAttackSector) == 0)
				{
					if (attackSectorAngle > 0)
					{
						inRangeArea |= ERange.InBlocksAttackSector;
					}
				}
				else
				{
					if (attackSectorAngle <= 0)
					{
						inRangeArea &= ~ERange.InBlocksAttackSector;
					}
				}
				
				if ((inRangeArea & ERange.InRangeAttackSector) == 0)
				{
					if (attackSectorPercent > fireArcAngle || attackSectorRelativePercent > arcAngleToTarget)
					{
						fireAngle = attackSectorAngle;
						inRangeArea |= ERange.InRangeAttackSector;
					}
				}
				else
				{
					if (attackSectorPercent < fireArcAngle * 0.9f && attackSectorRelativePercent < arcAngleToTarget * 0.9f)
					{
						inRangeArea &= ~ERange.InRangeAttackSector;
					}
				}
				
				if ((inRangeArea & ERange.InAttackResponseArea) != 0)
				{
					if (minDistance > attackResponseRange * 1.05f)
					{
						inRangeArea &= ~ERange.InAttackResponseArea;
					}
				}
				else
				{
					if (minDistance < attackResponseRange * 0.99f)
					{
						if (unit.IsUnderAIControl && !neighborUnit.IsUnderAIControl && unit.kind == EUnitKind.Skirmish)
						{
							inRangeArea |= ERange.InAttackResponseArea;
						}
						
						inRangeArea |= ERange.InAttackResponseArea;
					}
				}

				if ((inRangeArea & ERange.InFallbackArea) != 0)
				{
					if (minDistance > fallbackRange * 1.05f)
					{
						inRangeArea &= ~ERange.InFallbackArea;
					}
				}
				else
				{
					if (minDistance < fallbackRange * 0.99f)
					{
						inRangeArea |= ERange.InFallbackArea;
					}
				}

				if ((inRangeArea & ERange.InChargeArea) != 0)
				{
					if (minDistance > chargeRange * 1.05f)
					{
						inRangeArea &= ~ERange.InChargeArea;
					}
				}
				else
				{
					if (minDistance < chargeRange * 0.99f)
					{
						inRangeArea |= ERange.InChargeArea;
					}
				}

				// Range-attack distance uses effectiveRange with the same 0.99/1.05 hysteresis as
				// the other flags.
				if ((inRangeArea & ERange.InRangeAttackArea) != 0)
				{
					if (minDistance > responseDistanceRange * 1.05f)
					{
						inRangeArea &= ~ERange.InRangeAttackArea;
					}
				}
				else
				{
					if (minDistance < responseDistanceRange * 0.99f)
					{
						if (unit.IsUnderAIControl && !neighborUnit.IsUnderAIControl && unit.kind == EUnitKind.Skirmish)
						{
							inRangeArea |= ERange.InRangeAttackArea;
						}
						
						inRangeArea |= ERange.InRangeAttackArea;
					}
				}

				// A target whose hiding is delayed cannot be shot at, even inside the fire sector.
				if (neighbor != null && neighbor.isHidingDelayed && (inRangeArea & ERange.InRangeAttackArea) != 0 && (inRangeArea & ERange.InRangeAttackSector) != 0)
				{
					inRangeArea &= ~ERange.InRangeAttackArea;
				}

				// An enemy in range and in the sector is still dropped from range attack if
				// terrain blocks sight between the closest points of the two rectangles.
				if (isEnemy && (inRangeArea & ERange.InRangeAttackArea) != 0 && (inRangeArea & ERange.InRangeAttackSector) != 0 && !UnitUtil.IsVisible(closestUnitPointOnRect.ConvertPos(), closestNeighborPointOnRect.ConvertPos()))
				{
					inRangeArea &= ~ERange.InRangeAttackArea;
				}

				if ((inRangeArea & ERange.InAIResponseArea) != 0)
				{
					if (minDistance > aiRange * 1.05f)
					{
						inRangeArea &= ~ERange.InAIResponseArea;
					}
				}
				else
				{
					if (minDistance < aiRange * 0.99f)
					{
						inRangeArea |= ERange.InAIResponseArea;
					}
				}
			}

			// Reached by both paths, including the surrendered jump, so the threat flag is kept
			// for every non-general pair.
			Checks:
			if ((inRangeArea & ERange.InThreatArea) != 0)
			{
				if (minDistance > threatRange * 1.05f)
				{
					inRangeArea &= ~ERange.InThreatArea;
				}
			}
			else
			{
				if (minDistance < threatRange * 0.99f)
				{
					inRangeArea |= ERange.InThreatArea;
				}
			}

			// With no flags left, this unit stops targeting the neighbour and the record is
			// swapped out, as in the general branch.
			if (inRangeArea == ERange.None)
			{
				if (unit.target != null && unit.target.id == neighborUnit.id)
				{
					unit.CleanupArrow();
				}

				if (unit.Target != null && unit.Target.id == neighborUnit.id)
				{
					unit.Target = null;
				}

				if (neighbor != null)
				{
					if (neighborIndex != --neighborsCount)
					{
						Neighbor tmp = neighborsBuffer[neighborIndex];
						neighborsBuffer[neighborIndex] = neighborsBuffer[neighborsCount];
						neighborsBuffer[neighborsCount] = tmp;
					}

					unit.neighborsCount = neighborsCount;
				}

				return;
			}

			if (neighbor == null)
			{
				if (neighborsBuffer[neighborsCount] == null)
				{
					neighborsBuffer[neighborsCount] = new Neighbor();
				}

				neighbor = neighborsBuffer[neighborsCount];
				++unit.neighborsCount;

				neighbor.unit = neighborUnit;
				neighbor.mainUnit = unit;
			}

			// Every per-pair field is rewritten here, so stale values from a reused record do not
			// survive the recompute.
			neighbor.minDistance = minDistance;
			neighbor.responseDistance = responseDistance;
			neighbor.dist = distance;
			neighbor.meleeAttackSide = meleeAttackSide;
			neighbor.meleeAttackSideTime = meleeAttackSideTime;
			neighbor.inRangeArea = inRangeArea;
			neighbor.isEnemy = isEnemy;
			neighbor.angleRange = fireAngle;
			neighbor.lastUpdateTime = RuntimeVars.time + FixedTimeStamp;
			neighbor.isTransformDirty = false;
		}

		/// <summary>
		/// Returns the closest enemy by MinDistance that is valid, not retreating or surrendered,
		/// visible to its enemy, and judged a good melee target. Returns null if none qualifies.
		/// </summary>
		public UnitModel BestCandidateForMelee(UnitModel unit)
		{
			UnitModel bestCandidateForMelee = null;
			float minDistance = float.MaxValue;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel u = units[index];

				if (unit.side == u.side)
				{
					continue;
				}

				if (!u.IsValid)
				{
					continue;
				}

				if (u.flags[(int)EUnitState.Retreating])
				{
					continue;
				}

				if (u.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (!u.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}

				if (!IsGoodAsMeleeTargetFor(unit, u))
				{
					continue;
				}

				float distance = u.MinDistance(unit);

				if (bestCandidateForMelee == null || distance < minDistance)
				{
					bestCandidateForMelee = u;
					minDistance = distance;
				}
			}

			return bestCandidateForMelee;
		}

		/// <summary>
		/// Artillery firing anything other than canister returns 1, and a target without a
		/// neighbour record returns 0. Otherwise the cached value is recomputed when it is 0.5 s
		/// past its stamp; the stamp moves 1 to 2 s ahead, so refreshes happen every 1.5 to 2.5 s.
		/// </summary>
		public float GetFriendlyFireModifier(UnitModel unit, UnitModel target)
		{
			if (unit.kind == EUnitKind.Artillery && unit.shootType != EShootType.Canister)
			{
				return 1.0f;
			}

			Neighbor neighbor = unit.GetNeighbor(target);

			if (neighbor == null)
			{
				return 0.0f;
			}

			if (neighbor.friendlyFireModifierTime + 0.5f <= RuntimeVars.realtimeSinceStartup)
			{
				UnitUtil.CalcFriendlyFire(unit, target, unit.dir, out neighbor.friendlyFireModifier);
				neighbor.friendlyFireModifierTime = RuntimeVars.realtimeSinceStartup + RandomHelper.Range(1.0f, 2.0f);
			}

			return neighbor.friendlyFireModifier;
		}

		/// <summary>
		/// Nearest unit of another side that is visible to its enemy, found through AnyNearestUnit.
		/// </summary>
		public UnitModel AnyNearestEnemy(UnitModel unit, bool skipCaptive = false)
		{
			return AnyNearestUnit(unit.Position, unit.side, skipCaptive, true);
		}

		/// <summary>
		/// Nearest valid allied combat unit (not supply or general, not surrendered or retreating)
		/// that the general can reach without enemies on the path. Returns null if none qualifies.
		/// </summary>
		public UnitModel BestNearestForGeneral(UnitModel general)
		{
			UnitModel nearestModel = null;
			float minDistance = 0.0f;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unitModel = units[index];

				if (!unitModel.IsValid)
				{
					continue;
				}

				if (unitModel.side != general.side)
				{
					continue;
				}

				if (unitModel.kind == EUnitKind.Supply)
				{
					continue;
				}

				if (unitModel.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (unitModel.kind == EUnitKind.General)
				{
					continue;
				}

				if (unitModel.flags[(int)EUnitState.Retreating])
				{
					continue;
				}

				if (UnitUtil.HasEnemiesOnPathToTarget(general, unitModel))
				{
					continue;
				}

				float distance = unitModel.Distance(general);

				if (nearestModel == null)
				{
					nearestModel = unitModel;
					minDistance = distance;
				}
				else if (distance < minDistance)
				{
					minDistance = distance;
					nearestModel = unitModel;
				}
			}

			return nearestModel;
		}

		/// <summary>
		/// Linear scan for the closest unit not on sideToSkip. A unit standing exactly at position
		/// is skipped, which excludes the caller when its own position is passed. Returns null if
		/// nothing qualifies.
		/// </summary>
		public UnitModel AnyNearestUnit(Vector3 position, ESide sideToSkip, bool skipCaptive, bool checkVisibility = false)
		{
			UnitModel nearestModel = null;
			float minDistance = 0.0f;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unitModel = units[index];

				if (!unitModel.IsValid)
				{
					continue;
				}

				if (unitModel.side == sideToSkip)
				{
					continue;
				}

				if (unitModel.kind == EUnitKind.Supply)
				{
					continue;
				}

				if (skipCaptive && unitModel.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (checkVisibility && !unitModel.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}

				if (unitModel.Position == position)
				{
					continue;
				}

				if (unitModel.flags[(int)EUnitState.Retreating])
				{
					continue;
				}

				float distance = unitModel.Distance(position);

				if (nearestModel == null)
				{
					nearestModel = unitModel;
					minDistance = distance;
				}
				else if (distance < minDistance)
				{
					minDistance = distance;
					nearestModel = unitModel;
				}
			}

			return nearestModel;
		}

		/// <summary>
		/// Collects units whose UI rectangle contains the point or lies within radius of it. The
		/// shared pool is returned with a null after the last hit, so callers read until the first
		/// null.
		/// </summary>
		public UnitModel[] UnitsInRadius(Vector2 point, float radius)
		{
			int count = unitsCount;
			
			int unitsInPoolCount = 0;
			
			for (int index = 0; index < count; ++index)
			{
				UnitModel unitModel = units[index];
				
				RotatedRect rect = unitModel.uiRect;
				
				if (rect.IsInside(point))
				{
					unitsPool[unitsInPoolCount++] = unitModel;
				}
				else if (RotatedRect.SqrDistancePointRect(ref point, rect) <= radius * radius)
				{
					unitsPool[unitsInPoolCount++] = unitModel;
				}
			}

			unitsPool[unitsInPoolCount] = null;

			return unitsPool;
		}

		/// <summary>
		/// True when any other-side unit's centre lies within radius and the unit is not already in
		/// melee with it.
		/// </summary>
		public bool HasEnemiesInRadius(UnitModel unit, float radius)
		{
			for (int i = unitsCount, index = 0; index < i; ++index)
			{
				UnitModel u = units[index];

				if (u.side == unit.side)
				{
					continue;
				}

				float xDiff = unit.position.x - u.position.x;
				float zDiff = unit.position.z - u.position.z;

				if (xDiff * xDiff + zDiff * zDiff > radius * radius)
				{
					continue;
				}

				if (unit.InArea(u, ERange.InMeleeAttackArea))
				{
					continue;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Three passes over the live units. The first prunes melee contacts and resets units with
		/// no contact. The second pairs individual melee dots with enemy dots. The third applies
		/// melee damage and sets MeleeCombat.
		/// </summary>
		private void UpdateMeleeStates()
		{
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unit = units[index];

				unit.flags[(int)EUnitState.MeleeCombat] = false;

				if (unit.flags[(int)EUnitState.Surrendered] || unit.kind == EUnitKind.Supply)
				{
					continue;
				}

				int neighborsInMeleeAttackAreaCount = 0;
				int neighborsCount = unit.neighborsCount;

				Neighbor[] neighborsBuffer = unit.neighbors;

				for (int j = 0; j < neighborsCount; ++j)
				{
					Neighbor neighbor = neighborsBuffer[j];

					if (neighbor.unit.flags[(int)EUnitState.Surrendered] || neighbor.unit.kind == EUnitKind.Supply)
					{
						continue;
					}

					if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) != 0 && neighbor.isEnemy)
					{
						// A contact is kept only if the enemy has melee dots, or is artillery or a
						// general; otherwise that direction loses its melee flag.
						if (neighbor.unit.meleeDotsCount > 0 || neighbor.unit.kind == EUnitKind.Artillery || neighbor.unit.kind == EUnitKind.General)
						{
							neighborsPool[neighborsInMeleeAttackAreaCount++] = neighbor;
						}
						else
						{
							neighbor.inRangeArea &= ~ERange.InMeleeAttackArea;
						}
					}
				}

				// With no contacts left, all dots leave melee and follow links are cut, including
				// the partner's link when it points back.
				if (neighborsInMeleeAttackAreaCount == 0)
				{
					unit.meleeDotsCount = 0;

					for (int i = 0; i < unit.aliveDots; ++i)
					{
						Dot dot = unit.dots[i];

						dot.inMelee = false;

						if (dot.followDot)
						{
							dot.followDot = false;

							if (dot.targetDot.targetDot == dot)
							{
								dot.targetDot.followDot = false;
							}
						}
					}

					unit.flags[(int)EUnitState.MeleeCombat] = false;
				}
			}

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unit = units[index];

				int possibleTargetsInMeleeAttackAreaCount = 0;
				int neighborsInMeleeAttackAreaCount = 0;
				int neighborsCount = unit.neighborsCount;

				Neighbor[] neighborsBuffer = unit.neighbors;

				for (int j = 0; j < neighborsCount; ++j)
				{
					Neighbor neighbor = neighborsBuffer[j];

					if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) != 0 && neighbor.isEnemy)
					{
						neighborsPool[neighborsInMeleeAttackAreaCount++] = neighbor;
						possibleTargetsInMeleeAttackAreaCount += neighbor.unit.meleeDotsCount;
					}
				}

				float meleeStopDistance = unit.entProps.meleeStopDistance;
				// The side with no more melee dots than its opponents can engage holds position;
				// for example, 10 own dots against 15 enemy dots gives true. Units in a
				// fortification also hold position.
				bool freezePosition = unit.meleeDotsCount <= possibleTargetsInMeleeAttackAreaCount || unit.Fortification != null;

				for (int j = 0; j < unit.meleeDotsCount; ++j)
				{
					Dot dot = unit.meleeDots[j];

					// A dot keeps its partner until targetingTime; after that both link counts are
					// undone so it can pick again.
					if (dot.followDot)
					{
						if (dot.targetingTime > RuntimeVars.time)
						{
							continue;
						}

						--dot.targetDot.enemyCount;
						dot.followDot = false;

						if (dot.targetDot.targetDot == dot)
						{
							dot.targetDot.targetDot = null;
							dot.targetDot.followDot = false;
							--dot.enemyCount;
						}

						dot.targetDot = null;
					}

					dot.targetStopDistance = meleeStopDistance;

					Dot min = null;

					int groupingLimit = unit.kind != EUnitKind.Artillery ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.maximumMeleeGrouping : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.maximumMeleeGroupingVsArtillery;

					// Looks for the first enemy dot with fewer than groupingIndex attackers,
					// starting from unengaged ones. With groupingLimit 3, it tries enemy dots with
					// 0 attackers first, then 1; dots with more are never chosen.
					for (int groupingIndex = 1; groupingIndex < groupingLimit; ++groupingIndex)
					{
						for (int i = 0; i < neighborsInMeleeAttackAreaCount; ++i)
						{
							Neighbor neighbor = neighborsPool[i];

							UnitModel neighborModel = neighbor.unit;

							if (neighborModel.meleeDotsCount == 0)
							{
								continue;
							}

							// ReSharper disable once ForCanBeConvertedToForeach
							for (int k = 0; k < neighborModel.meleeDotsCount; ++k)
							{
								if (neighborModel.meleeDots[k].enemyCount < groupingIndex)
								{
									min = neighborModel.meleeDots[k];

									break;
								}
							}

							if (min != null)
							{
								break;
							}
						}

						if (min != null)
						{
							break;
						}
					}

					if (min == null)
					{
						continue;
					}

					// The attacker and its target get opposite freeze settings, so one side moves
					// toward the other.
					dot.freezePosition = freezePosition;
					dot.followDot = true;
					dot.targetDot = min;
					++min.enemyCount;
					min.freezePosition = !freezePosition;

					float durationMin = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeTargetDurationMin;
					float durationMax = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeTargetDurationMax;
					
					// Engagement lasts a random time between the configured bounds, or exactly
					// their midpoint when randomness is disabled.
					dot.targetingTime = RuntimeVars.time + (!MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? (durationMin + durationMax) * 0.5f : RandomHelper.Range(durationMin, durationMax));

					// If the chosen enemy dot is free, it is linked back to this dot so the pair
					// engages mutually.
					if (!min.followDot)
					{
						++dot.enemyCount;
						min.targetStopDistance = meleeStopDistance;
						min.targetDot = dot;
						min.followDot = true;
						min.targetingTime = RuntimeVars.time + (!MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? (durationMin + durationMax) * 0.5f : RandomHelper.Range(durationMin, durationMax));
					}
				}
			}

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unitModel = units[index];

				if(unitModel.kind == EUnitKind.General || unitModel.kind == EUnitKind.Supply)
				{
					continue;
				}

				// The returned array is read up to the first null. A second entry means several
				// enemies, which applies meleeMultiplePenalty to each hit.
				Neighbor[] neighbors = unitModel.EnemiesInArea(ERange.InMeleeAttackArea);
				Neighbor nearest = neighbors[0];

				if(nearest != null)
				{
					float damageMultiple = neighbors[1] == null ? 1.0f : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeMultiplePenalty;
					int neighboursIndex = 0;

					while(neighbors[neighboursIndex] != null)
					{
						Neighbor neighbor = neighbors[neighboursIndex++];

						if (neighbor.unit.flags[(int)EUnitState.Surrendered])
						{
							continue;
						}
						
						// Once the rear or flank window has expired, hits count as plain melee.
						if(neighbor.meleeAttackSideTime < RuntimeVars.time)
						{
							neighbor.meleeAttackSide = EAttackSide.AttackedMelee;
						}

						float damage = MeleeDmg(unitModel, neighbor.unit, RuntimeVars.deltaTime) * damageMultiple * unitModel.entity.GetMeleeDamageModifier(neighbor.meleeAttackSide);

						if (damage > 0)
						{
							neighbor.unit.DoDamage(damage, neighbor.meleeAttackSide, EAttackType.Melee, unitModel);
						}
					}

					unitModel.CancelHoldFire();

					unitModel.flags[(int)EUnitState.MeleeCombat] = true;
				}
			}
		}

		/// <summary>
		/// Damage this step: random factor, melee constant, melee stat (plus an artillery bonus),
		/// efficiency and dot-count curves, engaged HP and dt, scaled by the target's input
		/// modifier. The engaged share is meleeDotsCount / aliveDots, floored at minMeleeDmgFactor;
		/// 20 of 100 dots gives 0.2 of HP.
		/// </summary>
		private static float MeleeDmg(UnitModel unit, UnitModel enemy, float dt)
		{
			float cof1 = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeRandLow;
			float cof2 = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.meleeRandHi;
			float rnd = !MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? 1.0f : RandomHelper.Range(cof1, cof2);
			float meleeConstant = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.damageConstantMelee;
			float meleeDotsFactor = (float)unit.meleeDotsCount / (float)unit.aliveDots;

			if (meleeDotsFactor < MonoBehaviourSingleton<UnitPreference>.instance.minMeleeDmgFactor)
			{
				meleeDotsFactor = MonoBehaviourSingleton<UnitPreference>.instance.minMeleeDmgFactor;
			}

			float health = meleeDotsFactor * unit.HP;


			float melee = unit.melee;

			if (enemy.kind == EUnitKind.Artillery)
			{
				melee += unit.entProps.meleeBonusAgainstArtillery;
			}


			float firePower = rnd * meleeConstant * melee * MonoBehaviourSingleton<UnitPreference>.instance.efficiencyDependency.Evaluate(unit.efficiency) * MonoBehaviourSingleton<UnitPreference>.instance.meleeDotDependencyCurve.Evaluate(unit.meleeDotsCount) * health * dt;

			firePower *= enemy.entity.inputMeleeDamageModifier;

			return firePower;
		}
		
		/// <summary>
		/// Sets the height to 13 and keeps only the yaw of the rotation.
		/// </summary>
		public static void NormalizeTransform(Transform t)
		{
			Vector3 tran = t.position; 
			tran.y = 13;
			t.position = tran;
			
			t.rotation = Quaternion.Euler(0, t.rotation.eulerAngles.y, 0);
		}

		/// <summary>
		/// True when the commander judges the enemy too strong, when enemies near the target
		/// outweigh the unit and its allies, or when a long move would cross enemies. The radius is
		/// min(2 * effectiveRange, 300); with effectiveRange 200 it is 300, and the path test needs
		/// a target farther than about 367.
		/// </summary>
		public bool IsLocationLockedForUnit(UnitModel unit, Vector3 targetPos)
		{
			float relativeEnemyStrength = unit.aiData.commander.RelativeEnemyToAllyStrength(unit, targetPos);
			
			if (relativeEnemyStrength > unit.aiData.commander.Settings.enemiesStrengthFactorForFallBackMovement)
			{
				return true;
			}

			float radius = Mathf.Min(unit.effectiveRange * 2.0f, 300.0f);

			float sqrRadius = radius * radius;

			float enemyStrength = 0.0f;

			float allyStrength = unit.Strength;

			Vector3 the_vector = targetPos - unit.Position;
			the_vector.y = 0;
			float targetDist = the_vector.sqrMagnitude;

			for (int j = 0; j < unitsCount; ++j)
			{
				UnitModel u = units[j];

				if (u.id == unit.id)
				{
					continue;
				}

				Vector3 v = u.Position - targetPos;

				if (v.x * v.x + v.z * v.z < sqrRadius)
				{
					if (unit.side == u.side)
					{
						allyStrength += u.Strength;
					}
					else
					{
						enemyStrength += u.Strength;
					}
				}
			}

			if (allyStrength < enemyStrength)
			{
				return true;
			}
			
			if (targetDist > sqrRadius * 1.5f && HasEnemiesOnPath(unit, the_vector.normalized, Mathf.Sqrt(targetDist), unit.rect.size.x * MonoBehaviourSingleton<UnitPreference>.instance.raycastToPlaceholderWidthMultiplyer, null, false))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a corridor quad that starts as wide as the unit's front and ends radius * 0.5 to
		/// each side of the end point. Returns true if a relevant enemy rectangle ahead of the unit
		/// intersects it. Enemies already in melee, good melee targets of melee-only units,
		/// generals, supplies and surrendered units are ignored.
		/// </summary>
		public bool HasEnemiesOnPath(UnitModel unit, Vector3 dir, float dist, float radius, UnitModel unitToSkip, bool skipMeleeCheck = false)
		{
			const float width = 0.5f;

			Vector2 pos2d = unit.rect.center;
			float offsetX = unit.rect.size.x * 0.5f;

			float dirXZ = dir.x;
			float dirYZ = dir.z;

			pathPoints[0].x = pos2d.x - dirYZ * offsetX;
			pathPoints[1].x = pos2d.x + dirYZ * offsetX;
			pathPoints[0].y = pos2d.y + dirXZ * offsetX;
			pathPoints[1].y = pos2d.y - dirXZ * offsetX;

			pos2d.x = pos2d.x + dirXZ * dist;
			pos2d.y = pos2d.y + dirYZ * dist;

			pathPoints[2].x = pos2d.x - dirYZ * radius * width;
			pathPoints[3].x = pos2d.x + dirYZ * radius * width;
			pathPoints[2].y = pos2d.y + dirXZ * radius * width;
			pathPoints[3].y = pos2d.y - dirXZ * radius * width;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel unit2 = units[index];

				if (unitToSkip == unit2 || !unit2.IsValid)
				{
					continue;
				}

				if (unit2.side == unit.side || unit2.kind == EUnitKind.General || unit2.kind == EUnitKind.Supply)
				{
					continue;
				}

				if (unit2.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (unit.isMeleeOnly && IsGoodAsMeleeTargetFor(unit, unit2))
				{
					continue;
				}

				if (!skipMeleeCheck)
				{
					if (unit.InArea(unit2, ERange.InMeleeAttackArea))
					{
						continue;
					}

					if (unitToSkip != null && unitToSkip.InArea(unit2, ERange.InMeleeAttackArea))
					{
						continue;
					}
				}

				float diffX = unit2.rect.center.x - unit.rect.center.x;
				float diffY = unit2.rect.center.y - unit.rect.center.y;

				// Enemies whose centre lies behind the unit along dir are not on the path.
				if (diffX * dir.x + diffY * dir.z < 0.0f)
				{
					continue;
				}

				if (RotatedRect.IsIntersecting(pathPoints, unit2.rect.points))
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Searches aliveAndDeads, so dead units are found too; the first match is returned, or
		/// null.
		/// </summary>
		public UnitModel GetUnit(uint id)
		{
			for (int index = 0; index < aliveAndDeadsCount; ++index)
			{
				if (aliveAndDeads[index].id == id)
				{
					return aliveAndDeads[index];
				}
			}

			return null;
		}
		
		public UnitModel GetUnit(string strID)
		{
			for (int index = 0; index < aliveAndDeadsCount; ++index)
			{
				if (aliveAndDeads[index].strID == strID)
				{
					return aliveAndDeads[index];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first unit, alive or dead, whose Contains accepts the id.
		/// </summary>
		public UnitModel GetContainsUnit(uint unitId)
		{
			for (int index = 0; index < aliveAndDeadsCount; ++index)
			{
				if (aliveAndDeads[index].Contains(unitId))
				{
					return aliveAndDeads[index];
				}
			}

			return null;
		}

		public UnitModel GetContainsUnit(string strID)
		{
			for (int index = 0; index < aliveAndDeadsCount; ++index)
			{
				if (aliveAndDeads[index].Contains(strID))
				{
					return aliveAndDeads[index];
				}
			}

			return null;
		}

		/// <summary>
		/// Creates the per-side parent object on first request. Sides other than North and South
		/// get null.
		/// </summary>
		public Transform UnitsParent(ESide side)
		{
			Transform parent = null;

			switch (side)
			{
				case ESide.North:
					if (northUnitsParent == null)
					{
						northUnitsParent = new GameObject(NorthUnitsPoolName).transform;
					}
					
					parent = northUnitsParent;

					break;

				case ESide.South:
					if (southUnitsParent == null)
					{
						southUnitsParent = new GameObject(SouthUnitsPoolName).transform;
					}
					
					parent = southUnitsParent;

					break;
			}

			return parent;
		}
		
		/// <summary>
		/// Restores train state from a save or starts in Delay. Dead trains go only into
		/// aliveAndDeads. Guns are spread evenly around the centre of the gun line: 4 guns at
		/// spacing s sit at -1.5s, -0.5s, 0.5s and 1.5s.
		/// </summary>
		public TrainModel CreateTrain(TrainView view, TrainModelInitData initData, Save.Unit.SavedTrain savedTrain = null)
		{
			TrainModel model = new TrainModel(initData);

			if (savedTrain != null)
			{
				model.CurrentState = savedTrain.state;
				model.targetPos = savedTrain.targetPos;
				model.startDistanceSqr = savedTrain.startDistanceSqr;
			}
			else
			{
				model.CurrentState = ETrainState.Delay;
			}

			view.Init(model);
			if (model.CurrentState == ETrainState.Dead)
			{
				aliveAndDeads[aliveAndDeadsCount++] = model;
			}
			else
			{
				// Add runs before Init, so the model already has its slot index during
				// initialisation.
				Add(model);	
			}

			model.Init(view.transform);

			Transform gunsPoints = view.viewConfig.gunsLinePos;
			Vector2 spacing = Vector2.right * view.viewConfig.gunsSpacing;

			for (int i = 0; i < model.aliveDots; ++i)
			{
				model.dots[i].pos = gunsPoints.TransformPoint(spacing * ((float)i - (float)model.aliveDots / 2.0f + 0.5f)).ConvertPos();
			}

			// to init units with zero speed
			model.Locked = true;
			return model;
		}
		
		/// <summary>
		/// Same setup as CreateTrain, except that a ship with no HP left is kept only as dead and
		/// the save restores travel progress.
		/// </summary>
		public ShipModel CreateShip(ShipView view, ShipModelInitData initData, Save.Unit.SavedShip savedShip = null)
		{
			ShipModel model = new ShipModel(initData);
			if (savedShip != null)
			{
				model.progress = savedShip.progress;
			}
			view.Init(model);
			
			if (model.hp <= 0)
			{
				aliveAndDeads[aliveAndDeadsCount++] = model;
			}
			else
			{
				Add(model);	
			}

			model.Init(view.transform);

			Transform gunsPoints = view.viewConfig.gunsLinePos;
			
			Vector2 spacing = Vector2.right * view.viewConfig.gunsSpacing;
			for (int i = 0; i < model.aliveDots; ++i)
			{
				model.dots[i].pos = gunsPoints.TransformPoint(spacing * ((float)i - (float)model.aliveDots / 2.0f + 0.5f)).ConvertPos();
			}
			
			// to init units with zero speed
			model.Locked = true;
			return model;
		}

		/// <summary>
		/// Creates and registers a unit, then handles capture and player AI division membership.
		/// Add runs before Init so the index is set during initialisation.
		/// </summary>
		public UnitModel CreateUnit(UnitModelInitData initData)
		{
			UnitModel unitModel = initData.CreateModel();
			GameObject go = new GameObject(unitModel.name);
			SoundSystem.instance.LoadEntityEffects(unitModel.entProps);

			Add(unitModel);
			unitModel.Init(go.transform);
			
			// A captured unit is put in road column, unless it is supply, and AI-controlled
			// captured units are made to surrender.
			if (unitModel.IsCaptured)
			{
				bool isSupply = unitModel.kind == EUnitKind.Supply;
				
				if (!isSupply)
				{
					unitModel.Formation = EFormation.RoadColumn;
				}

				if (unitModel.IsUnderAIControl && !isSupply)
				{
					Planner.instance.Surrender(unitModel);
				}
			}

			if (unitModel.side == RuntimeVars.playerSide && unitModel.IsValid)
			{
				BattleUIController.instance.pages.general.armyOrder.MarkDirty();	
			}

			if (OnUnitCreated != null)
			{
				OnUnitCreated(unitModel);
			}

			if (unitModel.side == RuntimeVars.playerSide)
			{
				// Stops before the last slot, which holds the new unit, and joins the AI commander
				// of the first live unit in the same non-null division.
				for (int index = 0; index < unitsCount - 1; index++)
				{
					if (units[index].Division != unitModel.Division || unitModel.Division == null)
					{
						continue;
					}

					// Add this unit to AI division
					if (units[index].aiData != null)
					{
						units[index].aiData.commander.AddUnit(unitModel);

						if (units[index].aiData.defenseFrontline != null)
						{
							unitModel.aiData.defenseFrontline = units[index].aiData.defenseFrontline;
						}

						unitModel.aiData.attackObjective = units[index].aiData.attackObjective;
					}

					break;
				}
			}
			
			return unitModel;
		}

		/// <summary>
		/// Replaces a division with its brigades. The division's transform and size are captured
		/// before removal. Each brigade starts at the division centre, is placed at its formation
		/// slot clamped inside the division rectangle, and is ordered to move to the slot.
		/// </summary>
		public List<UnitModel> SplitDivision(DivisionModel divisionModel)
		{
			divisionModel.UpdateBrigades();

			Matrix4x4 divisionMatrix = divisionModel.LocalToWorldMatrix;
			Matrix4x4 divisionInverseMatrix = divisionModel.WorldToLocalMatrix;

			Vector2 size = divisionModel.rect.size;
			Vector3 pos = divisionModel.Position;
			Vector3 dir = divisionModel.Direction;
			
			List<BrigadeModelInitData> brigadesInitData = divisionModel.brigades;

			UnitManager.instance.RemoveUnitImmediate(divisionModel);
			
			List<UnitModel> models = new List<UnitModel>(brigadesInitData.Count);

			for (int index = brigadesInitData.Count - 1; index >= 0; --index)
			{
				BrigadeModelInitData unitModelInitData = brigadesInitData[index];

				unitModelInitData.position = pos;

				models.Add(UnitManager.instance.CreateUnit(unitModelInitData));
			}

			GroupFormationData settings = GroupFormationData.Load("Division" + models.Count);
			GroupFormation formation = GroupFormation.Create(settings.rows, settings.nextRowInterval, settings.nextUnitInterval, settings.emptyPlaceholderWidth, "SplitDivision", false);
			formation.Assign(models, pos.ConvertPos(), dir.ConvertPos());

			GroupFormationData.Row[] rows = formation.rows;
			
			for (int i = 0, rowsLength = rows.Length; i < rowsLength; ++i)
			{
				GroupFormationData.Row row = rows[i];

				for (int j = 0, placeholdersLength = row.placeholders.Length; j < placeholdersLength; ++j)
				{
					GroupFormationData.Placeholder placeholder = row.placeholders[j];
					
					if (placeholder.assignedUnit == null)
					{
						continue;
					}

					Vector3 gridPos = divisionMatrix.MultiplyPoint3x4(placeholder.assignedOffset.ConvertPos());
					
					NavMeshHit raycastHit;
					
					// If the terrain blocks the straight line to the slot, the slot is moved to
					// the hit point.
					if (TerrainController.instance.Raycast(placeholder.assignedUnit.Position.SnapYToZero(), gridPos.SnapYToZero(), out raycastHit, NavMeshArea.UnitAreaMask))
					{
						gridPos = raycastHit.position;
					}

					Vector2 unitPos = divisionInverseMatrix.MultiplyPoint3x4(gridPos).ConvertPos();

					// Largest local offset that keeps the brigade inside the division. For
					// example, division 100x40 with a 30x20 brigade gives (35, 10), so a local x
					// of 50 is clamped to 35.
					Vector2 distFromCenter = (size - placeholder.assignedUnit.rect.size) / 2f;

					if (distFromCenter.x <= 0)
					{
						unitPos.x = 0;
					}
					else
					{
						if (Mathf.Abs(unitPos.x) > distFromCenter.x)
						{
							unitPos.x = unitPos.x > 0 ? distFromCenter.x : -distFromCenter.x;
						}
					}

					if (distFromCenter.y <= 0)
					{
						unitPos.y = 0;
					}
					else
					{
						if (Mathf.Abs(unitPos.y) > distFromCenter.y)
						{
							unitPos.y = unitPos.y > 0 ? distFromCenter.y : -distFromCenter.y;
						}
					}

					// A zero offset leaves the brigade at the division centre.
					if (unitPos.sqrMagnitude > 0)
					{
						Vector3 newPos = divisionMatrix.MultiplyPoint3x4(unitPos.ConvertPos());

						TerrainController.instance.AdjustHeight(ref newPos, 0);

						placeholder.assignedUnit.Position = newPos;
						placeholder.assignedUnit.regimentModifier.InitDotPositions(EOffset.Idle);
					}

					// A brigade not yet standing on its slot gets a two-point move order toward
					// it.
					if (placeholder.assignedUnit.Distance(gridPos) > Mathf.Epsilon)
					{
						List<Vector2> path = new List<Vector2>(2) { placeholder.assignedUnit.PositionV2, gridPos.ConvertPos() };
						Path targetPath = Path.Create(path, dir);

						Planner.instance.MoveToTargetWithFire(placeholder.assignedUnit, targetPath);
					}

					// Formation links are cleared before the formation is released.
					placeholder.assignedUnit.groupFormation = null;
					placeholder.assignedUnit = null;
				}
			}

			formation.Release();
			
			UpdateColliders(true);

			return models;
		}

		/// <summary>
		/// Merges units into one division, adding the existing division named by the first unit's
		/// DivisionId at the front if it is missing. Brigades are collected in reverse order while
		/// each unit is removed, and the new division takes the first entry's rotation and
		/// position.
		/// </summary>
		public void CreateDivision(List<UnitModel> divisionUnits)
		{
			List<BrigadeModelInitData> newBrigades = new List<BrigadeModelInitData>();

			UnitModel unitModel = GetUnit(divisionUnits[0].DivisionId);
			
			if(unitModel != null && !divisionUnits.Contains(unitModel.id))
			{
				divisionUnits.Insert(0, unitModel);
			}

			for (int index = divisionUnits.Count - 1; index >= 0; --index)
			{
				UnitModel model = divisionUnits[index];

				model.AddBrigadesTo(newBrigades);

				RemoveUnitImmediate(model);
			}

			DivisionModelInitData unitInitData = new DivisionModelInitData(newBrigades) { rotation = divisionUnits[0].rotation, position = divisionUnits[0].Position };

			UnitManager.instance.CreateUnit(unitInitData);
			
			UpdateColliders(true);
		}
		
		/// <summary>
		/// Clears the target of every live unit that was targeting this unit.
		/// </summary>
		public void CleanUpTargets(UnitModel unit)
		{
			for (int index = 0; index < unitsCount; ++index)
			{
				if (units[index].target == unit)
				{
					units[index].Target = null;
				}
			}
		}

		/// <summary>
		/// Not surrounded while in melee or while a non-retreating ally is in the threat area.
		/// Otherwise the angular sectors of enemies within 500 (250000 squared) are merged, and the
		/// unit is surrounded when the largest free gap is below angleThresholdToSurrender.
		/// </summary>
		public bool IsSurrounded(UnitModel unit)
		{
			if (unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true))
			{
				return false;
			}

			if (unit.HasNotRetreatingAlliesInArea(ERange.InThreatArea))
			{
				return false;
			}

			sectors.sectorsCount = 0;

			for (int i = unitsCount, index = 0; index < i; ++index)
			{
				UnitModel u = units[index];

				if (u.side == unit.side)
				{
					continue;
				}

				float xDiff = u.Position.x - unit.Position.x;
				float zDiff = u.Position.z - unit.Position.z;

				float distSq = xDiff * xDiff + zDiff * zDiff;

				if (distSq > 250000f)
				{
					continue;
				}

				sectors.MergeFrom(UnitUtil.GetSectors(unit, u));
			}

			float maxGap = sectors.MaxGap;

			return maxGap < MonoBehaviourSingleton<UnitPreference>.instance.angleThresholdToSurrender;
		}

		/// <summary>
		/// Merges the sectors of visible, active enemies within radius that the unit can see, and
		/// returns their coverage with gaps under gapThreshold handled by Sectors.Coverage.
		/// </summary>
		public float EnemySectorCoverage(UnitModel unit, float radius, float gapThreshold)
		{
			sectors.sectorsCount = 0;

			float radiusSq = radius * radius;
			
			for (int count = unitsCount, index = 0; index < count; ++index)
			{
				UnitModel u = units[index];

				if (u.side == unit.side)
				{
					continue;
				}

				if (u.flags[(int)EUnitState.Surrendered] || u.flags[(int)EUnitState.Retreating] || !u.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}

				float xDiff = u.Position.x - unit.Position.x;
				float zDiff = u.Position.z - unit.Position.z;

				float distSq = xDiff * xDiff + zDiff * zDiff;

				if (distSq > radiusSq)
				{
					continue;
				}

				if (!unit.CanSee(u))
				{
					continue;
				}

				sectors.MergeFrom(UnitUtil.GetSectors(unit, u));
			}

			return sectors.Coverage(gapThreshold);
		}
		
		/// <summary>
		/// Returns another same-side supply with an overlapping supply type, ammunition left to
		/// deliver, and a target point (or position) within sqrt(1.2) of the larger response range
		/// of targetPos. Returns null if none.
		/// </summary>
		public UnitModel SupplyInTargetArea(SupplyModel supplyUnit, Vector3 targetPos)
		{
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel u = units[index];

				if (u.id == supplyUnit.id || u.kind != EUnitKind.Supply || u.side != supplyUnit.side)
				{
					continue;
				}

				SupplyModel supply = (SupplyModel)u;

				if (supplyUnit.SupplyArtillery && supply.SupplyArtillery || supplyUnit.SupplyInfantry && supply.SupplyInfantry)
				{
					float responseRange = supplyUnit.responseRange > supply.responseRange ? supplyUnit.responseRange : supply.responseRange;
					Vector3 targetPos2 = supply.isSupplyTargetActive ? supply.supplyTargetPoint : supply.Position;

					if ((targetPos2 - targetPos).sqrMagnitude < SupplyRangeFactor * responseRange * responseRange && supply.ammunitionCurrentCost > 0.0f)
					{
						return supply;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Keeps the current target unless a better one beats its score by the switch threshold.
		/// Each candidate point is the average position of a suppliable unit and its suppliable
		/// neighbours in range; three units at x = 0, 10 and 20 give x = 10.
		/// </summary>
		public bool TryGetTargetForSupply(SupplyModel supplyUnit, float supplyScoreThreshold, out Vector3 targetPos)
		{
			if (!supplyUnit.SupplyInfantry && !supplyUnit.SupplyArtillery)
			{
				targetPos = supplyUnit.position;

				return false;
			}

			targetPos = supplyUnit.isSupplyTargetActive ? supplyUnit.supplyTargetPoint : supplyUnit.position;
			
			bool isSupplyMoved = false;

			float maxScore = AmmunitionScore(supplyUnit, targetPos, 0.0f);
			// The switch threshold applies only when the current point already scores above zero;
			// otherwise any positive score wins.
			float supplyChangeTargetThreshold = maxScore > 0f ? MonoBehaviourSingleton<UnitPreference>.instance.supplyChangeTargetThreshold : 0f;

			for (int index1 = 0; index1 < unitsCount; ++index1)
			{
				UnitModel unitModel = units[index1];

				if (unitModel.side != supplyUnit.side || unitModel.flags[(int)EUnitState.Retreating] || unitModel.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (!unitModel.inBounds || unitModel.flags[(int)EUnitState.Shutter])
				{
					continue;
				}

				if (!supplyUnit.CanSupply(unitModel.kind))
				{
					continue;
				}

				Vector3 currentPos = unitModel.position;
				int count = 1;

				for (int index2 = 0; index2 < unitsCount; ++index2)
				{
					if (index1 == index2)
					{
						continue;
					}

					UnitModel neighborModel = units[index2];

					if (neighborModel.side != supplyUnit.side || neighborModel.flags[(int)EUnitState.Retreating] || neighborModel.flags[(int)EUnitState.Surrendered])
					{
						continue;
					}

					if (!neighborModel.inBounds || neighborModel.flags[(int)EUnitState.Shutter])
					{
						continue;
					}

					float xDiff = neighborModel.position.x - unitModel.position.x;
					float zDiff = neighborModel.position.z - unitModel.position.z;

					if (xDiff * xDiff + zDiff * zDiff < SupplyRangeFactor * supplyUnit.responseRange * supplyUnit.responseRange)
					{
						if (!supplyUnit.CanSupply(neighborModel.kind))
						{
							continue;
						}

						currentPos.x += neighborModel.position.x;
						currentPos.z += neighborModel.position.z;

						++count;
					}
				}

				Vector3 avgPos = currentPos;
				float invUnits = 1.0f / count;
				avgPos.x *= invUnits;
				avgPos.z *= invUnits;

				// An unwalkable average is replaced by the last corner of a navmesh path toward
				// it. Candidates with no path are skipped.
				if (!supplyUnit.IsWalkable(avgPos))
				{
					int mask = NavMeshArea.UnitAreaMask;

					if (supplyUnit.flags[(int)EUnitState.CanCrossBorder])
					{
						mask |= NavMeshArea.BorderMask;
					}

					Vector3 start = supplyUnit.Position;
					start.y = 0;
					avgPos.y = 0.0f;

					if (NavMesh.CalculatePath(start, avgPos, mask, GOAP.Target.NavMeshPath.navMeshPath))
					{
						int cornerCount = GOAP.Target.NavMeshPath.navMeshPath.GetCornersNonAlloc(pathCorners);

						avgPos = pathCorners[cornerCount - 1];
					}
					else
					{
						continue;
					}
				}

				float score = AmmunitionScore(supplyUnit, avgPos, supplyScoreThreshold);

				// A point already covered by another supply is not taken.
				if (score > maxScore + supplyChangeTargetThreshold && SupplyInTargetArea(supplyUnit, avgPos) == null)
				{
					maxScore = score;
					targetPos = avgPos;
					isSupplyMoved = true;
				}
			}

			if (isSupplyMoved)
			{
				supplyUnit.supplyTargetPoint = targetPos;
			}

			return isSupplyMoved;
		}
		
		/// <summary>
		/// Sums (1 - ammunition left / ammunition total) * hp over eligible units within sqrt(2)
		/// response ranges of point. The sum is zeroed when the average need across all eligible
		/// units, near or far, is below the threshold.
		/// </summary>
		public float AmmunitionScore(SupplyModel supplyModel, Vector3 point, float minUnitScoreThreshold)
		{
			float score = 0.0f;
			int unitsCount = 0;
			float healthy = 0.0f;

			for (int index = 0; index < this.unitsCount; ++index)
			{
				UnitModel unitModel = units[index];
				
				if (unitModel.side != supplyModel.side || unitModel.flags[(int)EUnitState.Retreating] || unitModel.flags[(int)EUnitState.Surrendered])
				{
					continue;
				}

				if (!supplyModel.CanSupply(unitModel.kind))
				{
					continue;
				}
				
				unitsCount++;

				float xDiff = point.x - unitModel.position.x;
				float zDiff = point.z - unitModel.position.z;

				if (xDiff * xDiff + zDiff * zDiff < 2 * supplyModel.responseRange * supplyModel.responseRange)
				{
					float unitFactor = 1.0f - unitModel.ammunitionCurrentCost / unitModel.ammunitionTotalCost;
					score += unitFactor;
					healthy += unitFactor * unitModel.hp;
				}
			}

			if (unitsCount > 0 && score / unitsCount < minUnitScoreThreshold)
			{
				healthy = 0.0f;
			}

			return healthy;
		}

		/// <summary>
		/// Nearest same-side valid supply with stock that can supply this unit's kind, within
		/// minDistToLookForSupply and with no enemies on the way. Returns null if none.
		/// </summary>
		public SupplyModel NearestSupply(UnitModel unit)
		{
			float minDistance = MonoBehaviourSingleton<UnitPreference>.instance.minDistToLookForSupply * MonoBehaviourSingleton<UnitPreference>.instance.minDistToLookForSupply;
			SupplyModel nearestSupply = null;

			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel u = units[index];

				if (u.kind != EUnitKind.Supply || u.side != unit.side || !u.IsValid)
				{
					continue;
				}

				SupplyModel supply = (SupplyModel)u;

				if (supply.currentSupplyCost <= 0.0f)
				{
					continue;
				}
				
				if (!supply.CanSupply(unit.kind))
				{
					continue;
				}

				float xDiff = unit.Position.x - supply.Position.x;
				float zDiff = unit.Position.z - supply.Position.z;

				float dist = xDiff * xDiff + zDiff * zDiff;

				if (dist < minDistance && !UnitUtil.HasEnemiesOnPathToTarget(unit, supply))
				{
					minDistance = dist;
					nearestSupply = supply;
				}
			}

			return nearestSupply;
		}

		/// <summary>
		/// The target must be artillery or have a melee power ratio, (target + 1) / (attacker + 1),
		/// within the factor; with 50 against 100 the ratio is 51/101, about 0.5. It must also be
		/// reachable. Powers are then re-summed with the units already in melee and the target's
		/// covering fire, and must still favour the attacker.
		/// </summary>
		public bool IsGoodAsMeleeTargetFor(UnitModel attacker, UnitModel target)
		{
			float relativeMeleeFactor = attacker.kind != EUnitKind.Cavalry ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.commonRelativeMeleeFactor : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.cavalryRelativeMeleeFactor;

			if (target.kind == EUnitKind.Artillery || (target.MeleePower + 1.0f) / (attacker.MeleePower + 1.0f) <= relativeMeleeFactor)
			{
				if (!UnitUtil.HasEnemiesOnPathToTarget(attacker, target))
				{
					float unitMeleePower = target.MeleePower;
					float modelMeleePower = attacker.MeleePower;
					float unitFirePower = target.FirePower;

					for (int i = 0; i < unitsCount; ++i)
					{
						UnitModel unitModel = units[i];

						if (unitModel.id == target.id)
						{
							continue;
						}

						if (unitModel.kind == EUnitKind.Supply || unitModel.kind == EUnitKind.General)
						{
							continue;
						}

						if (unitModel.side != target.side)
						{
							if (unitModel.InArea(target, ERange.InMeleeAttackArea))
							{
								modelMeleePower += unitModel.MeleePower;
							}
						}
						else
						{
							if (unitModel.InArea(target, ERange.InMeleeAttackArea))
							{
								unitMeleePower += unitModel.MeleePower;
							}

							if (!unitModel.isMeleeOnly && unitModel.InArea(target, ERange.InRangeAttackArea))
							{
								// A shooter counts as cover only if it is free or aiming at the
								// attacker, and within allyCoverFactor of its effective range.
								if (unitModel.target == null || unitModel.target == attacker)
								{
									if (unitModel.MinDistance(target) < unitModel.effectiveRange * MonoBehaviourSingleton<UnitPreference>.instance.allyCoverFactor)
									{
										unitFirePower += unitModel.FirePower;
									}
								}
							}
						}
					}

					if ((unitMeleePower + 1.0f) / (modelMeleePower + 1.0f) < relativeMeleeFactor && unitFirePower < attacker.HP * MonoBehaviourSingleton<UnitPreference>.instance.firePowerFactor)
					{
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Queued until ExecuteDelayedActions runs after ApplyFrame in the next Update.
		/// </summary>
		public void AddPlannerAction(IPlannerAction action)
		{
			plannerActions.Add(action);
		}

		/// <summary>
		/// Empties the unit's own neighbour list and removes it from every live unit's list.
		/// </summary>
		public void RemoveUnitCollider(UnitModel model)
		{
			model.neighborsCount = 0;

			for (int index = 0; index < unitsCount; ++index)
			{
				units[index].RemoveNeighbor(model.id);
			}
		}

		/// <summary>
		/// Sums the Strength of visible, non-retreating units of one side, divided by their
		/// distance to the point; a unit 100 away adds Strength/100. Squared distance is floored at
		/// 1, so no unit adds more than its Strength.
		/// </summary>
		private float RelativeStrengthForPos(UnitModel unit, ESide side, Vector3 targetPos)
		{
			float strength = 0.0f;

			for (int index1 = 0; index1 < unitsCount; ++index1)
			{
				UnitModel u1 = units[index1];

				if (unit.id == u1.id)
				{
					continue;
				}

				if (u1.side != side)
				{
					continue;
				}

				if (u1.flags[(int)EUnitState.Retreating] || !u1.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}
				
				float xDiff = targetPos.x - u1.Position.x;
				float zDiff = targetPos.z - u1.Position.z;

				float dist = xDiff * xDiff + zDiff * zDiff;

				if (dist < 1.0f)
				{
					dist = 1.0f;
				}

				strength += u1.Strength / Mathf.Sqrt(dist);
			}

			return strength;
		}
		
		/// <summary>
		/// Plain sum of the Strength of visible, non-retreating units of one side within
		/// chaseStrengthRadius of the point.
		/// </summary>
		public float StrengthForPos(UnitModel unit, ESide side, Vector3 targetPos)
		{
			float radius = MonoBehaviourSingleton<UnitPreference>.instance.chaseStrengthRadius;

			float sqrRadius = radius * radius;

			float strength = 0.0f;

			for (int index1 = 0; index1 < unitsCount; ++index1)
			{
				UnitModel u1 = units[index1];

				if (unit.id == u1.id)
				{
					continue;
				}

				if (u1.side != side)
				{
					continue;
				}

				if (u1.flags[(int)EUnitState.Retreating] || !u1.flags[(int)EUnitState.VisibleToEnemy])
				{
					continue;
				}

				float xDiff = targetPos.x - u1.Position.x;
				float zDiff = targetPos.z - u1.Position.z;

				float dist = xDiff * xDiff + zDiff * zDiff;

				if (dist < sqrRadius)
				{
					strength += u1.Strength;
				}
			}

			return strength;
		}
		
		/// <summary>
		/// Ratio with 1 added to each side so neither can divide by zero; an ally sum of 3 against
		/// an enemy sum of 1 gives 2. The unit's own Strength is added to the ally side.
		/// </summary>
		public float RelativeAlliesToEnemiesStrength(UnitModel unit, Vector3 targetPos)
		{
			float enemy = RelativeStrengthForPos(unit, unit.side.Opposite(), targetPos);
			float ally = RelativeStrengthForPos(unit, unit.side, targetPos) + unit.Strength;

			return (1.0f + ally) / (1.0f + enemy);
		}
		
		public float UnitToEnemiesStrength(UnitModel unit, Vector3 targetPos)
		{
			float strength = StrengthForPos(unit, unit.side.Opposite(), targetPos);

			return (1.0f + unit.Strength) / (1.0f + strength);
		}

		/// <summary>
		/// False if the unmerge area overlaps another unmerging unit of the same kind or an idle
		/// unit of that kind, leaves the field bounds, or is blocked by terrain from the unit's
		/// position.
		/// </summary>
		public bool IsGoodTargetForUnmerge(UnitModel unit)
		{
			for (int index = 0; index < unitsCount; ++index)
			{
				UnitModel u = units[index];

				if (u.id == unit.id || !u.IsValid || u.kind != unit.kind)
				{
					continue;
				}

				if (u.flags[(int)EUnitState.Unmerging] && RotatedRect.IsIntersecting(unit.unmergeRect.points, u.unmergeRect.points))
				{
					return false;
				}

				if (!u.IsMoving && RotatedRect.IsIntersecting(unit.unmergeRect.points, u.idleRect.points))
				{
					return false;
				}
			}

			Vector3 unitPos = unit.Position;
			unitPos.y = 0;

			Vector3 unmergeAreaPos = unit.unmergeRect.center.ConvertPos();
			
			if (!TerrainController.instance.InGameFieldBounds(unmergeAreaPos))
			{
				return false;
			}

			// No obstacles check

			if (TerrainController.instance.Raycast(unitPos, unmergeAreaPos, out _, NavMeshArea.UnitAreaMask))
			{
				return false;
			}

			return true;
		}
	}
}
