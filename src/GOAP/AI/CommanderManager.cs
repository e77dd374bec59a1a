/*
 * Keeps one shared list of units and objective points, and passes every addition and removal on to
 * each Commander it owns. Init builds the instance, whose constructor creates a first commander
 * for the side opposite the player with root id uint.MaxValue. CreateCommander adds later
 * commanders and replays the stored objectives and units into them, so a late commander sees the
 * same world as the others. Update and CleanupGoals forward to every commander. Destroy tears the
 * commanders down and clears the static instance, so Init must run again before further use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.AI {
	public class CommanderManager {
		public static CommanderManager instance;
		readonly List<Commander> commanders = new List<Commander>(10);
		readonly List<UnitModel> units = new List<UnitModel>(256);
		readonly List<MapPoint.ObjectivePoint> objectives = new List<MapPoint.ObjectivePoint>(30);


		CommanderManager() {
			LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
			commanders.Add(new Commander(RuntimeVars.playerSide.Opposite(), uint.MaxValue));
		}
		public static void Init()
		{
			instance = new CommanderManager();
		}
		public void Destroy() {
			for(int i = commanders.Count - 1; i >= 0; --i) {
				commanders[i].Destroy();
			}
			commanders.Clear();
			instance = null;
		}

		public Commander DebugtAI { get; set; }
		public Commander DefaultAI {
			// This is the commander made in the constructor. It stays at index 0 because new
			// commanders are appended, unless DestroyCommander removes it.
			get { return commanders[0]; }
		}
		#region units
		public void AddUnit(UnitModel unit) {
			// Units that are out of bounds or already listed are logged and rejected, so neither
			// this list nor any commander receives them.
			if(!unit.InBounds) {
				Debug.LogError("Trying to add unit with position out of the game bounds: " + unit);
				return;
			}
			if(units.Contains(unit.id)) {
				Debug.LogError("Unit already in list: " + unit);
				return;
			}
			units.Add(unit);
			for(int i = commanders.Count - 1; i >= 0; --i) {
				commanders[i].AddUnit(unit);
			}
		}
		public void RemoveUnit(UnitModel unit) {
			if(!units.Remove(unit)) {
				return;
			}
			// Walking backwards lets DestroyCommander remove the current entry without skipping
			// the rest. A true result from RemoveUnit destroys that commander.
			for(int i = commanders.Count - 1; i >= 0; --i) {
				if(commanders[i].RemoveUnit(unit)) {
					DestroyCommander(commanders[i]);
				}
			}
		}
		#endregion

		#region objectives
		public void AddObjective(MapPoint.ObjectivePoint objectivePoint) {
			objectives.Add(objectivePoint);
			for(int i = commanders.Count - 1; i >= 0; --i) {
				commanders[i].AddObjective(objectivePoint);
			}
		}

		public void RemoveObjective(MapPoint.ObjectivePoint objectivePoint) {
			if(objectives.Remove(objectivePoint)) {
				for(int i = commanders.Count - 1; i >= 0; --i) {
					commanders[i].RemoveObjective(objectivePoint);
				}
			}
		}
		#endregion

		public void Update(float dt) {
			for(int i = commanders.Count - 1; i >= 0; --i) {
				commanders[i].Update(dt);
			}
		}
		public void CleanupGoals() {
			for(int i = commanders.Count - 1; i >= 0; --i) {
				commanders[i].CleanupGoals();
			}
		}

		public Commander GetCommander(uint rootId) {
			for(int i = commanders.Count - 1; i >= 0; --i) {
				Commander commander = commanders[i];
				if(commander.rootId == rootId) {
					return commander;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the settings of the most recently added commander on that side, or null when
		/// there is none.
		/// </summary>
		public AISettings GetSettings(ESide side) {
			for(int i = commanders.Count - 1; i >= 0; --i) {
				Commander commander = commanders[i];
				if(commander.side == side) {
					return commander.Settings;
				}
			}
			return null;
		}
		public Commander CreateCommander(ESide side, uint rootId) {
			Commander commander = new Commander(side, rootId);
			commanders.Add(commander);

			int count = objectives.Count;
			for(int i = 0; i < count; ++i) {
				commander.AddObjective(objectives[i]);
			}
			count = units.Count;
			for(int i = 0; i < count; ++i) {
				commander.AddUnit(units[i]);
			}
			return commander;
		}
		public bool DestroyCommander(Commander commander) {
			bool res = commanders.Remove(commander);
			if(res) {
				commander.Destroy();
			}
			return res;
		}
	}
}
