/*
 * Tracks map points such as boost points, supply points and objectives. Each point comes from the
 * loaded scene, the battle object hierarchy or the current mission, and carries data recording
 * which side has seen it. A generic Manager per point type keeps scene, battle and active lists.
 * The static Manager forwards each call to the boost, supply and objectives managers in turn.
 * Calls must run in order: Init builds each manager and gathers scene points, InitBattle gathers
 * battle points and initializes them all, UpdateList rebuilds the active set, and UpdateColliders
 * and UpdateVisibility then work only on active points. InitData snapshots each point's data by
 * name for saving. BoostPoint.Init reads it back when a saved battle starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GOAP;
using GOAP.AI;
using UnityEngine;
using UnityEngine.UI;

namespace MapPoint
{
	/// <summary>
	/// Self-referencing base for per-point saved data. T is the concrete subclass, so Clone and the
	/// loader can create it through the new() constraint.
	/// </summary>
	public abstract class Data<T> where T : Data<T>, new()
	{
		private const ushort VERSION = 1;

		public bool isVisibleNorth = false;
		public bool isVisibleSouth = false;

		public Data() { }

		/// <summary>
		/// Copies only the two visibility flags. Subclasses with extra fields override this, call
		/// it, and then copy their own fields.
		/// </summary>
		public virtual T Clone()
		{
			return new T
			{
				isVisibleNorth = isVisibleNorth,
				isVisibleSouth = isVisibleSouth
			};
		}

		public bool IsVisibleToPlayer
		{
			get
			{
				// Any player side other than North reads the South flag.
				return RuntimeVars.playerSide == ESide.North ? isVisibleNorth : isVisibleSouth;
			}
		}

		/// <summary>
		/// Subclasses call this first and then read their own version tag. The stream therefore
		/// holds the base version, the two flags, then the subclass version and fields.
		/// </summary>
		public virtual void Load(BinaryReader r)
		{
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Exception("Not supported save version " + version);
			}
		}

		void LoadCurrent(BinaryReader r)
		{
			isVisibleNorth = r.ReadBoolean();
			isVisibleSouth = r.ReadBoolean();
		}

		public virtual void Write(BinaryWriter w)
		{
			w.Write(VERSION);
			w.Write(isVisibleNorth);
			w.Write(isVisibleSouth);
		}
	}

	/// <summary>
	/// Generic manager for one point type. T is the concrete manager that fills the static
	/// instance, U is the point component, and X is that point's data type.
	/// </summary>
	public abstract class Manager<T, U, X> where T : Manager<T, U, X>, new() where U : Point<U, X> where X : Data<X>, new()
	{
		/// <summary>
		/// Points currently in play. Scene and battle points join it through UpdateList, and
		/// mission points are appended there too.
		/// </summary>
		public List<U> activePoints = new List<U>();
		public U[] scenePoints;
		public U[] battlePoints;

		public static T instance;

		/// <summary>
		/// Registers itself with the level's object tracker and collects every U component that
		/// FindObjectsOfType returns from the loaded scene.
		/// </summary>
		public Manager()
		{
			LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

			scenePoints = UnityEngine.Object.FindObjectsOfType<U>();
		}

		/// <summary>
		/// Creates a new manager, replacing any previous instance. The constructor runs the scene
		/// search at this moment.
		/// </summary>
		internal static void Init()
		{
			instance = new T();
		}

		/// <summary>
		/// Needs BattleLogic.instance. Passing false to GetComponentsInChildren skips inactive
		/// children. Scene points are initialized here, not when the manager is constructed.
		/// </summary>
		internal void InitBattle()
		{
			battlePoints = BattleLogic.instance.gameObject.GetComponentsInChildren<U>(false);

			for (int ind = 0, count = scenePoints.Length; ind < count; ind++)
			{
				scenePoints[ind].Init(EPointType.Scene);
			}

			for (int ind = 0, count = battlePoints.Length; ind < count; ind++)
			{
				battlePoints[ind].Init(EPointType.Battle);
			}
		}

		/// <summary>
		/// Removes scene points from the active list before destroying them, so the second loop
		/// destroys only the remaining active points, such as battle and mission points.
		/// </summary>
		public virtual void Destroy()
		{
			for (int ind = scenePoints.Length - 1; ind >= 0; ind--)
			{
				U point = scenePoints[ind];
				activePoints.Remove(point);
				point.Destroy();
			}
			scenePoints = null;

			// The loop header caches the count in ind and counts with i.
			for (int ind = activePoints.Count, i = 0; i < ind; i++)
			{
				U point = activePoints[i];
				point.Destroy();
			}

			activePoints = null;
			instance = null;
		}

		internal virtual void UpdateColliders(UnitModel[] units, int unitsCount)
		{
			for (int ind = activePoints.Count, i = 0; i < ind; i++)
			{
				U point = activePoints[i];
				point.UpdateColliders(units, unitsCount);
			}
		}

		internal void UpdateVisibility(bool[] northTable, bool[] southTable)
		{
			for (int ind = activePoints.Count, i = 0; i < ind; i++)
			{
				U point = activePoints[i];
				point.UpdateVisibility(northTable, southTable);
			}
		}

		/// <summary>
		/// Searches scene points first, then battle points, each from the end, and returns null
		/// when nothing matches. battlePoints is set only by InitBattle.
		/// </summary>
		public U GetSceneOrBattlePoint(string name)
		{
			for (int ind = scenePoints.Length - 1; ind >= 0; ind--)
			{
				if (scenePoints[ind].name == name)
				{
					return scenePoints[ind];
				}
			}
			for (int ind = battlePoints.Length - 1; ind >= 0; ind--)
			{
				if (battlePoints[ind].name == name)
				{
					return battlePoints[ind];
				}
			}
			return null;
		}
		public U GetActivePoint(string name)
		{
			for (int ind = activePoints.Count - 1; ind >= 0; ind--)
			{
				U point = activePoints[ind];
				if (point.name == name)
				{
					return activePoints[ind];
				}
			}
			return null;
		}
		/// <summary>
		/// Builds the snapshot from the static instance, not from this object.
		/// </summary>
		public InitData GetInitData()
		{
			return new InitData(instance);
		}

		/// <summary>
		/// Rebuilds the active set in four passes. First, points no longer in the scene or battle
		/// arrays (earlier mission points) are deactivated and destroyed, except objective points
		/// marked dontDestroyBetweenMissions. Second, invalid points are deactivated but kept.
		/// Third, valid scene and battle points not yet active are activated. Fourth, every point
		/// under the current mission is initialized as a Mission point and activated.
		/// </summary>
		internal virtual void UpdateList()
		{
			for (int ind = activePoints.Count - 1; ind >= 0; ind--)
			{
				U point = activePoints[ind];
				if (Array.IndexOf(scenePoints, point) < 0 && Array.IndexOf(battlePoints, point) < 0)
				{
					if (point is ObjectivePoint && (point as ObjectivePoint).dontDestroyBetweenMissions)
					{
						continue;
					}
					activePoints.RemoveAt(ind);
					point.Deactivate();
					point.Destroy();
				}
			}
			// Walks backwards so RemoveAt does not shift entries that are still to be checked.
			for (int ind = activePoints.Count - 1; ind >= 0; ind--)
			{
				U point = activePoints[ind];
				if (!point.IsValid)
				{
					activePoints.RemoveAt(ind);
					point.Deactivate();
				}
			}
			for (int ind = 0; ind < scenePoints.Length; ind++)
			{
				U point = scenePoints[ind];
				if (!point.IsValid || activePoints.Contains(point))
				{
					continue;
				}
				activePoints.Add(point);
				point.Activate();
			}
			
			for (int ind = 0; ind < battlePoints.Length; ind++)
			{
				U point = battlePoints[ind];
				if (!point.IsValid || activePoints.Contains(point))
				{
					continue;
				}
				activePoints.Add(point);
				point.Activate();
			}

			// Requires a current mission. Its points are added without a Contains check.
			var mission = BattleLogic.instance.missionManager.CurrentMission;
			var missionPoints = mission.GetComponentsInChildren<U>();
			foreach (var missionPoint in missionPoints)
			{
				missionPoint.Init(EPointType.Mission);
				activePoints.Add(missionPoint);
				missionPoint.Activate();
			}
		}

		/// <summary>
		/// Serializable snapshot of every point's data, keyed by point name.
		/// </summary>
		public class InitData
		{
			private const ushort VERSION = 0;

			public List<Rec> points;

			/// <summary>
			/// Active points come first, then inactive scene points, then inactive battle points.
			/// Each Rec holds a clone, so later changes on the live points do not alter the
			/// snapshot.
			/// </summary>
			public InitData(T manager)
			{
				var count = manager.activePoints.Count;
				points = new List<Rec>(count);
				for (int i = 0; i < count; i++)
				{
					points.Add(new Rec(manager.activePoints[i]));
				}
				count = manager.scenePoints.Length;
				for (int i = 0; i < count; i++)
				{
					var p = manager.scenePoints[i];
					if (manager.activePoints.Contains(p))
					{
						continue;
					}
					points.Add(new Rec(p));
				}
				count = manager.battlePoints.Length;
				for (int i = 0; i < count; i++)
				{
					var p = manager.battlePoints[i];
					if (manager.activePoints.Contains(p))
					{
						continue;
					}
					points.Add(new Rec(p));
				}
			}
			public InitData(InitData cloneObject)
			{
				var count = cloneObject.points.Count;
				points = new List<Rec>(count);
				for (int i = 0; i < count; i++)
				{
					points.Add(new Rec(cloneObject.points[i]));
				}
			}

			public InitData(BinaryReader r)
			{
				ushort version = r.ReadUInt16();
				switch (version)
				{
					case VERSION:
						LoadCurrent(r);
						break;
					default:
						throw new Exception("Not supported save version " + version);
				}
			}

			/// <summary>
			/// Searches from the end and returns null when no record has that name. BoostPoint.Init
			/// then creates fresh data.
			/// </summary>
			public X GetDataForPoint(string pointName)
			{
				for (int i = points.Count - 1; i >= 0; i--)
				{
					var point = points[i];
					if (point.name == pointName)
					{
						return point.data;
					}
				}
				return null;
			}

			private void LoadCurrent(BinaryReader r)
			{
				int count = r.ReadInt32();
				points = new List<Rec>(count);
				for (int i = 0; i < count; ++i)
				{
					points.Add(new Rec(r));
				}
			}

			public void Write(BinaryWriter w)
			{
				w.Write(VERSION);
				int count = points.Count;
				w.Write(count);
				for (int i = 0; i < count; i++)
				{
					points[i].Write(w);
				}
			}

			/// <summary>
			/// One saved point: its name plus a copy of its data.
			/// </summary>
			public class Rec
			{
				private const ushort VERSION = 0;

				public string name;
				public X data;

				public Rec(U point)
				{
					name = point.name;
					data = point.GetData();
				}
				public Rec(Rec cloneObject)
				{
					name = cloneObject.name;
					// Clones the data so both snapshots stay independent.
					data = cloneObject.data.Clone();
				}

				public Rec(BinaryReader r)
				{
					ushort version = r.ReadUInt16();
					switch (version)
					{
						case VERSION:
							LoadCurrent(r);
							break;
						default:
							throw new Exception("Not supported save version " + version);
					}
				}

				void LoadCurrent(BinaryReader r)
				{
					name = r.ReadString();
					// Creates X through its parameterless constructor. Load is virtual, so the
					// subclass reads its own fields as well.
					data = new X();
					data.Load(r);
				}

				public void Write(BinaryWriter w)
				{
					w.Write(VERSION);
					w.Write(name);
					data.Write(w);
				}
			}
		}
	}

	/// <summary>
	/// Forwards each lifecycle call to the boost, supply and objectives managers, always in that
	/// order.
	/// </summary>
	public static class Manager
	{
		public static void Init()
		{
			BoostManager.Init();
			SupplyManager.Init();
			ObjectivesManager.Init();
		}

		public static void InitBattle()
		{
			BoostManager.instance.InitBattle();
			SupplyManager.instance.InitBattle();
			ObjectivesManager.instance.InitBattle();
		}

		public static void UpdateColliders()
		{
			// The same unit array and count are passed to all three managers.
			var units = UnitManager.instance.units;
			var unitsCount = UnitManager.instance.unitsCount;
			BoostManager.instance.UpdateColliders(units, unitsCount);
			SupplyManager.instance.UpdateColliders(units, unitsCount);
			ObjectivesManager.instance.UpdateColliders(units, unitsCount);
		}

		public static void UpdateVisibility(bool[] northTable, bool[] southTable)
		{
			BoostManager.instance.UpdateVisibility(northTable, southTable);
			SupplyManager.instance.UpdateVisibility(northTable, southTable);
			ObjectivesManager.instance.UpdateVisibility(northTable, southTable);
		}

		public static void UpdateList()
		{
			BoostManager.instance.UpdateList();
			SupplyManager.instance.UpdateList();
			ObjectivesManager.instance.UpdateList();
		}
	}

	/// <summary>
	/// Base component for one map point. data is set only by InitInternal, so the other members
	/// assume Init has run.
	/// </summary>
	public abstract class Point<T, U> : MonoBehaviour where T : Point<T, U> where U : Data<U>, new()
	{
		protected U data;
		bool active = false;

		protected Vector3 position;
		/// <summary>
		/// Line-of-sight grid index of the point's position, recomputed on every UpdateVisibility.
		/// </summary>
		int losInd = -1;

		public abstract void Init(EPointType type);

		/// <summary>
		/// Caches the position once, with Y snapped to zero, so later moves of the transform are
		/// not seen. When the player's side already sees the point, its HUD is built and hidden
		/// right away, and Activate shows it later.
		/// </summary>
		protected void InitInternal(U data)
		{
			LevelManager.objectsTracker.AddTrackedObject(this, name);

			this.data = data;
			UnitManager.NormalizeTransform(transform);
			position = transform.position.SnapYToZero();

			if (data.IsVisibleToPlayer)
			{
				InitHud();
				HideHud();
			}
		}

		/// <summary>
		/// Returns a clone, so callers never change the live data.
		/// </summary>
		public U GetData()
		{
			return data.Clone();
		}

		public virtual void Destroy()
		{
			Destroy(gameObject);
		}

		public Vector3 Position
		{
			get
			{
				return position;
			}
		}

		internal virtual void UpdateColliders(UnitModel[] units, int unitsCount) { }

		/// <summary>
		/// Visibility flags only ever go from false to true. When the player's own side sees the
		/// point for the first time, its HUD is created. Both tables must have an entry at the
		/// point's LOS index.
		/// </summary>
		internal virtual void UpdateVisibility(bool[] northTable, bool[] southTable)
		{
			losInd = TerrainModifiersManager.instance.LosIndexAtPos(position);
			if (!data.isVisibleNorth && northTable[losInd])
			{
				data.isVisibleNorth = true;
				if (RuntimeVars.playerSide == ESide.North)
				{
					InitHud();
				}
			}
			if (!data.isVisibleSouth && southTable[losInd])
			{
				data.isVisibleSouth = true;
				if (RuntimeVars.playerSide == ESide.South)
				{
					InitHud();
				}
			}
		}

		protected virtual void InitHud() { }

		protected virtual void ShowHud() { }

		protected virtual void HideHud() { }

		/// <summary>
		/// Decides whether UpdateList may keep or add this point to the active list.
		/// </summary>
		internal abstract bool IsValid { get; }

		internal virtual void Activate()
		{
			active = true;
		}

		internal virtual void Deactivate()
		{
			active = false;
		}

		public bool IsActive
		{
			get
			{
				return active;
			}
		}
	}

	/// <summary>
	/// Adds no fields, but writes its own version tag after the base data, so the stream is: base
	/// version, two flags, then this version.
	/// </summary>
	public sealed class BoostData : Data<BoostData>
	{
		private const ushort VERSION = 2;

		/// <summary>
		/// The point argument is ignored, and the data starts with both visibility flags false.
		/// </summary>
		public BoostData(BoostPoint point) { }
		public BoostData() { }

		public override void Load(BinaryReader r)
		{
			base.Load(r);
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Exception("Not supported save version " + version);
			}
		}

		void LoadCurrent(BinaryReader r)
		{ }

		public override void Write(BinaryWriter w)
		{
			base.Write(w);
			w.Write(VERSION);
		}
	}

	public sealed class BoostManager : Manager<BoostManager, BoostPoint, BoostData>
	{
		/// <summary>
		/// Each point held by a side marks cells in the player's table when it is the player's
		/// side, otherwise in the AI table. Neutral points reveal nothing.
		/// </summary>
		public void UpdateLos(ESide playerSide, bool[] playerLosTable, bool[] aiLosTable)
		{
			for (int ind = activePoints.Count, i = 0; i < ind; i++)
			{
				var point = activePoints[i];
				var side = point.Side;
				if (side != ESide.Neutral)
				{
					activePoints[i].UpdateLos(playerSide == side ? playerLosTable : aiLosTable);
				}
			}
		}

		/// <summary>
		/// True when any active boost point reveals the unit.
		/// </summary>
		public bool IsVisible(UnitModel unit)
		{
			for (int ind = activePoints.Count, i = 0; i < ind; i++)
			{
				if (activePoints[i].IsVisible(unit))
				{
					return true;
				}
			}
			return false;
		}
	}

	public sealed class BoostPoint : Point<BoostPoint, BoostData>, IObjectAI
	{
		[SerializeField]
		private RectTransform hudPrefab;
		[SerializeField]
		private float priority;
		[TextArea(3, 10)]
		public string description;
		/// <summary>
		/// Base radius of the AI response area. ResponseAreaRadius may enlarge it.
		/// </summary>
		[SerializeField]
		private float radius = 100f;
		/// <summary>
		/// Radius used both to decide which side holds the point and for the AI capture check.
		/// </summary>
		[SerializeField]
		private float captureRange = 200f;
		/// <summary>
		/// Reveal radius for line of sight. Stealth shrinks it in IsVisible.
		/// </summary>
		[SerializeField]
		private float visibleDistance = 500f;

		BoostPointHud hud;

		/// <summary>
		/// The side holding the point, recomputed by UpdateColliders.
		/// </summary>
		ESide side = ESide.Neutral;

		public float Priority
		{
			get
			{
				return priority;
			}
		}

		/// <summary>
		/// In a saved battle, restores this point's data by name and falls back to fresh data when
		/// none is found. The type argument is not used.
		/// </summary>
		public override void Init(EPointType type)
		{
			BoostData data;
			if (RuntimeVars.startMode == EStartMode.SavedBattle)
			{
				data = RuntimeVars.savedGame.battle.boostPointsManagerData.GetDataForPoint(name);
				if (data == null)
				{
					data = new BoostData(this);
				}
			}
			else
			{
				data = new BoostData(this);
			}
			InitInternal(data);
		}

		public override void Destroy()
		{
			if (hud != null)
			{
				hud.Destroy();
			}
			base.Destroy();
		}

		public ESide Side
		{
			get
			{
				return side;
			}
		}

		internal override bool IsValid
		{
			get
			{
				return TerrainController.instance.InGameFieldBounds(position);
			}
		}

		internal override void Activate()
		{
			base.Activate();
			ShowHud();
		}

		internal override void Deactivate()
		{
			HideHud();
			base.Deactivate();
		}

		protected override void ShowHud()
		{
			if (hud != null)
			{
				hud.gameObject.SetActive(true);
			}
		}

		protected override void HideHud()
		{
			if (hud != null)
			{
				hud.gameObject.SetActive(false);
			}
		}

		public bool ShowDebugAI
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		/// <summary>
		/// The larger of radius and the commander's objective-point threshold for this side. For
		/// example, radius 100 with a threshold of 300 gives 300. When data or the commander is
		/// missing, it is just radius.
		/// </summary>
		public float ResponseAreaRadius
		{
			get
			{
				var value = radius;
				if (data != null && GOAP.AI.CommanderManager.instance != null)
				{
					var settings = GOAP.AI.CommanderManager.instance.GetSettings(Side);
					if (settings != null)
					{
						value = Mathf.Max(value, settings.enemiesDistanceThresholdObjectviePoint);
					}
				}
				return value;
			}
		}

		/// <summary>
		/// Each table index is a grid cell: column ind % levelWidth, row ind / levelWidth, with
		/// +0.5 moving to the cell centre. For example, levelWidth 4 and ind 6 give column 2, row
		/// 1, so x = 2.5*sizeScale + levelBoundsMinX. Cells whose centre is strictly inside
		/// visibleDistance are set to true and never cleared.
		/// </summary>
		public void UpdateLos(bool[] table)
		{
			var los = TerrainModifiersManager.instance.los;
			for (int ind = 0, count = table.Length; ind < count; ind++)
			{
				var x = (ind % los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinX;
				var z = (ind / los.levelWidth + 0.5f) * los.sizeScale + los.levelBoundsMinY;
				var distX = x - position.x;
				var distZ = z - position.z;
				if (distX * distX + distZ * distZ < visibleDistance * visibleDistance)
				{
					table[ind] = true;
				}
			}
		}

		/// <summary>
		/// Without a prefab, no HUD exists, and the show and hide calls do nothing.
		/// </summary>
		protected override void InitHud()
		{
			if (hudPrefab == null)
			{
				return;
			}

			RectTransform obj = Instantiate(hudPrefab);
			obj.SetParent(BattleUIController.instance.level0.boostPointsParent, false);
			hud = obj.GetComponent<BoostPointHud>();
			hud.Init(this);
		}

		public bool IsUnitInAIResponseArea(UnitModel unit)
		{
			return unit.InRange(position, ResponseAreaRadius);
		}

		public bool IsUnitInAICaptureArea(UnitModel unit)
		{
			return unit.InRange(position, captureRange);
		}

		public string DebugName => name;
		
		public float UserData { get; set; }

		/// <summary>
		/// MaxSize marks that no unit has been seen yet. If every valid unit within captureRange is
		/// on one side, that side holds the point. If units from different sides are there, the
		/// loop stops early with Neutral. If no unit is in range, the point is also Neutral.
		/// </summary>
		internal override void UpdateColliders(UnitModel[] units, int unitsCount)
		{
			ESide side = ESide.MaxSize;
			for (int i = 0; i < unitsCount; i++)
			{
				var unit = units[i];
				if (!unit.IsValid || !unit.InRange(position, captureRange))
				{
					continue;
				}
				if (side == ESide.MaxSize)
				{
					side = unit.Side;
				}
				else if (side != unit.Side)
				{
					this.side = ESide.Neutral;
					return;
				}
			}
			this.side = side != ESide.MaxSize ? side : ESide.Neutral;
		}

		/// <summary>
		/// Only a point held by North or South reveals anything, and only enemy units. The range is
		/// visibleDistance minus the unit's stealth, with minRange as the floor. For example, 500
		/// minus 150 stealth gives 350.
		/// </summary>
		public bool IsVisible(UnitModel unit)
		{
			if (!(side == ESide.North || side == ESide.South))
			{
				return false;
			}
			if (unit.side == side)
			{
				return false;
			}
			var distance = Mathf.Max(UnitPreference.instance.specialModifiers.minRange, visibleDistance - unit.stealthRange);
			return unit.InRange(position, distance);
		}

		public EGoalType GoalType
		{
			get
			{
				return EGoalType.BoostPoint;
			}
		}
		Vector3 IObjectAI.Position
		{
			get
			{
				return Position;
			}
		}
	}

	/// <summary>
	/// Objective state: the owning side, the capturing side and the score, serialized after the
	/// base visibility data.
	/// </summary>
	public sealed class ObjectiveData : Data<ObjectiveData>
	{
		// Version 0
		private const ushort VERSION = 0;

		public ESide side;
		public ESide captureSide;
		public float score;

		/// <summary>
		/// Takes its start side from the point. The score gets captureScore only when that side is
		/// not Neutral, otherwise it stays 0. The player's own side sees the objective from the
		/// start.
		/// </summary>
		public ObjectiveData(ObjectivePoint point)
		{
			side = point.startSide;
			captureSide = ESide.Neutral;
			if (side != ESide.Neutral)
			{
				score = point.captureScore;
			}

			switch (RuntimeVars.playerSide)
			{
				case ESide.South:
					isVisibleSouth = true;
					break;
				case ESide.North:
					isVisibleNorth = true;
					break;
			}
		}

		public ObjectiveData() { }

		/// <summary>
		/// The base clone copies the visibility flags, and this override adds the objective fields.
		/// </summary>
		public override ObjectiveData Clone()
		{
			var data = base.Clone();
			data.side = side;
			data.captureSide = captureSide;
			data.score = score;
			return data;
		}

		public override void Load(BinaryReader r)
		{
			base.Load(r);
			ushort version = r.ReadUInt16();
			switch (version)
			{
				case VERSION:
					LoadCurrent(r);
					break;
				default:
					throw new Exception("Not supported save version " + version);
			}
		}

		void LoadCurrent(BinaryReader r)
		{
			// The enums are stored as 32-bit integers, matching Write.
			side = (ESide)r.ReadInt32();
			captureSide = (ESide)r.ReadInt32();
			score = r.ReadSingle();
		}

		public override void Write(BinaryWriter w)
		{
			base.Write(w);
			w.Write(VERSION);
			w.Write((int)side);
			w.Write((int)captureSide);
			w.Write(score);
		}
	}
}
