/*
 * Captures the running battle as a plain data object and writes or reads it as a versioned binary
 * block. The parameterless constructor pulls state from the scene's singleton managers and from
 * the unit manager. Write emits a ushort version and then every section in a fixed order. The
 * reader constructor checks that version and reads the sections back in the same order. The saved
 * units, the reinforcement data and the shutter unit ids are each stored as an Int32 count
 * followed by that many items.
 */
namespace Save {
    using System.Collections.Generic;
    using System.IO;
    using MapPoint;
    using GOAP;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Unit;

    public class Battle {
        /// <summary>
        /// Write puts this first, and the reader constructor accepts only 7, so any change to the
        /// layout needs a new value here and a matching case.
        /// </summary>
        private const ushort VERSION = 7;
        public string levelName;
        public Manager<ObjectivesManager, ObjectivePoint, ObjectiveData>.InitData objectivePointsManagerData;
        public Manager<BoostManager, BoostPoint, BoostData>.InitData boostPointsManagerData;
        public Manager<SupplyManager, SupplyPoint, SupplyData>.InitData supplyPointsManagerData;
        public FortificationsManager.InitData fortificationsManagerData;
        public MissionManager.Data missionManagerData;
        public BattleController.Data battleControllerData;
        public System.DateTime battleTime;
        public float timeSinceBattleStart;
        public float timeSinceMissionStart;
        public List<SavedUnit> units;
        public Reinforcement.Data[] reinforcementsData;
        /// <summary>
        /// Ids of saved units that were in the Shutter state when captured; each one comes from a
        /// unit that was also added to units.
        /// </summary>
        public List<uint> shutterUnits;

        public Battle() {
            levelName = SceneManager.GetActiveScene().name;
            objectivePointsManagerData = ObjectivesManager.instance.GetInitData();
            boostPointsManagerData = BoostManager.instance.GetInitData();
            supplyPointsManagerData = SupplyManager.instance.GetInitData();
            fortificationsManagerData = FortificationsManager.instance.GetInitData();
            missionManagerData = BattleLogic.instance.missionManager.GetData();
            battleControllerData = BattleController.instance.GetData();
            battleTime = BattleLogic.instance.BattleTime;
            timeSinceBattleStart = BattleLogic.instance.TimeSinceBattleStart;
            timeSinceMissionStart = BattleLogic.instance.missionManager.TimeSinceMissionStart;
            reinforcementsData = ReinforcementsController.instance.GetData();
            // Only the first aliveAndDeadsCount entries of aliveAndDeads are visited; any entries
            // past that count are ignored.
            UnitModel[] allUnits = UnitManager.instance.aliveAndDeads;
            int allUnitsCount = UnitManager.instance.aliveAndDeadsCount;
            // unitsCount only sets the starting capacity; the list grows if more units qualify.
            units = new List<SavedUnit>(UnitManager.instance.unitsCount);
            shutterUnits = new List<uint>();
            for (int i = 0; i < allUnitsCount; i++) {
                UnitModel unit = allUnits[i];
                // Units flagged RestoreOnLoad become full SavedUnit records. Every other unit
                // becomes a BattleUnit appended to battleControllerData.units, which is why
                // battleControllerData has to be fetched above, before this loop.
                if (unit.RestoreOnLoad) {
                    units.Add(unit.CreateSavedUnit());
                    if (unit.State(EUnitState.Shutter)) {
                        shutterUnits.Add(unit.id);
                    }
                } else {
                    battleControllerData.units.Add(new BattleUnit(unit));
                }
            }
        }

        /// <summary>
        /// Reads a block produced by Write; any version other than 7 throws NotSupportedVersion
        /// right after the two version bytes.
        /// </summary>
        public Battle(BinaryReader r) {
            var version = r.ReadUInt16();
            switch (version) {
            case 7:
                LoadCurrent(r);
                break;
            default:
                throw new NotSupportedVersion($"Not supported {GetType()} version {version}");
            }
        }

        /// <summary>
        /// The stream carries no field tags, so this order must match Write exactly.
        /// </summary>
        private void LoadCurrent(BinaryReader r) {
            levelName = r.ReadString();
            objectivePointsManagerData =
                new Manager<ObjectivesManager, ObjectivePoint, ObjectiveData>.InitData(r);
            boostPointsManagerData =
                new Manager<BoostManager, BoostPoint, BoostData>.InitData(r);
            supplyPointsManagerData =
                new Manager<SupplyManager, SupplyPoint, SupplyData>.InitData(r);
            fortificationsManagerData = new FortificationsManager.InitData(r);
            missionManagerData = new MissionManager.Data(r);
            battleControllerData = new BattleController.Data(r);
            // The battle time is stored as DateTime ticks in an Int64.
            battleTime = new System.DateTime(r.ReadInt64());
            timeSinceBattleStart = r.ReadSingle();
            timeSinceMissionStart = r.ReadSingle();
            // Each collection is preceded by its Int32 count; a count of zero yields an empty
            // collection.
            int len = r.ReadInt32();
            units = new List<SavedUnit>(len);
            for (int i = 0; i < len; i++) {
                units.Add(r.ReadSavedUnit());
            }
            len = r.ReadInt32();
            reinforcementsData = new Reinforcement.Data[len];
            for (int i = 0; i < len; i++) {
                reinforcementsData[i] = new Reinforcement.Data(r);
            }
            len = r.ReadInt32();
            shutterUnits = new List<uint>(len);
            for (int i = 0; i < len; i++) {
                shutterUnits.Add(r.ReadUInt32());
            }
        }

        public void Write(BinaryWriter w) {
            w.Write(VERSION);
            w.Write(levelName);
            objectivePointsManagerData.Write(w);
            boostPointsManagerData.Write(w);
            supplyPointsManagerData.Write(w);
            fortificationsManagerData.Write(w);
            missionManagerData.Write(w);
            battleControllerData.Write(w);
            w.Write(battleTime.Ticks);
            w.Write(timeSinceBattleStart);
            w.Write(timeSinceMissionStart);
            int len = units.Count;
            w.Write(len);
            for (int i = 0; i < len; i++) {
                w.Write(units[i]);
            }
            len = reinforcementsData.Length;
            w.Write(len);
            for (int i = 0; i < len; i++) {
                reinforcementsData[i].Write(w);
            }
            len = shutterUnits.Count;
            w.Write(len);
            for (int i = 0; i < len; i++) {
                w.Write(shutterUnits[i]);
            }
        }
    }
}
