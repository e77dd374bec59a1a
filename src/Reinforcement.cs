/*
 * Schedules a group of units to enter battle at a set battle time and marches them into a target
 * formation. Data holds everything needed to spawn the group and is saved as versioned binary
 * records, with each nested PrefabUnit and Formation writing its own version number first.
 * Reinforcement works on its own copy of Data: Update polls on a countdown and calls Fire once
 * fireTime is reached, which creates the units, places them in the start formation and gives each
 * unit in the target formation a move action. Finished moves and a pending notification message
 * both lead to CheckFinished, which asks ReinforcementsController to drop the reinforcement once
 * neither is outstanding.
 */
using Ionic.Zip;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using GOAP;

public class Reinforcement
{
    /// <summary>
    /// Spawn description for one unit: the init data used to create it, whether artillery limbers
    /// at once, where it should march and which fortification it should occupy. targetPosition is
    /// filled in by InitUnitTarget during Fire, so a save taken after firing can reissue the same
    /// move.
    /// </summary>
    public class PrefabUnit
    {
        private const ushort VERSION = 1;

        public UnitModelInitData initData;
        public bool enableLimbering;
        public Vector2 targetPosition;
        public string targetFortification;

        public PrefabUnit()
        {
            // An empty string rather than null keeps Write working, because
            // BinaryWriter.Write(string) throws on null.
            targetFortification = string.Empty;
        }

        /// <summary>
        /// initData goes through CloneUnit instead of sharing the reference; the other fields are
        /// value types or strings.
        /// </summary>
        public PrefabUnit(PrefabUnit cloneObject)
        {
            initData = cloneObject.initData.CloneUnit();
            enableLimbering = cloneObject.enableLimbering;
            targetPosition = cloneObject.targetPosition;
            targetFortification = cloneObject.targetFortification;
        }

        /// <summary>
        /// Reads a record produced by Write: a ushort version comes first, and any value other than
        /// VERSION throws Save.NotSupportedVersion, so no other layout is accepted.
        /// </summary>
        public PrefabUnit(BinaryReader r)
        {
            ushort loadedVersion = r.ReadUInt16();
            switch (loadedVersion)
            {
                case VERSION:
                    {
                        LoadCurrent(r);
                        break;
                    }
                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + loadedVersion);
            }
        }

        /// <summary>
        /// Takes position, rotation and fortification from the spawn point; targetPosition is left
        /// as it was.
        /// </summary>
        public void AssignSpawnPoint(MissionManager.SpawnPoint spawnPoint)
        {
            initData.position = spawnPoint.position;
            initData.rotation = spawnPoint.rotation;
            targetFortification = spawnPoint.fortification;
        }

        /// <summary>
        /// Field order must match Write exactly, or every later field in the stream is misread.
        /// </summary>
        private void LoadCurrent(BinaryReader r)
        {
            initData = r.ReadUnitModelInitData();
            enableLimbering = r.ReadBoolean();
            targetPosition = r.ReadVector2();
            targetFortification = r.ReadString();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);
            w.Write(initData);
            w.Write(enableLimbering);
            w.Write(targetPosition);
            w.Write(targetFortification);
        }
    }

    /// <summary>
    /// Pairs a live unit with its move action so a completion can find and remove its entry, and
    /// Destroy can unsubscribe from every action.
    /// </summary>
    private class ActionUnit
    {
        public UnitModel model;
        public GOAP.Action.IAction action;
    }

    /// <summary>
    /// A set of unit ids plus a 2D anchor position and a yaw angle in degrees, which Fire turns
    /// into a placement matrix.
    /// </summary>
    public class Formation
    {
        private const ushort VERSION = 0;

        public List<uint> unitsID;
        public Vector2 position;
        public float rotation;

        public Formation() { }

        /// <summary>
        /// Copies the ids into a new list, so edits to the copy's list do not reach the source.
        /// </summary>
        public Formation(Formation cloneObject)
        {
            int count = cloneObject.unitsID.Count;
            unitsID = new List<uint>(count);
            for (int i = 0; i < count; i++)
            {
                unitsID.Add(cloneObject.unitsID[i]);
            }
            position = cloneObject.position;
            rotation = cloneObject.rotation;
        }

        public Formation(BinaryReader r)
        {
            ushort loadedVersion = r.ReadUInt16();
            switch (loadedVersion)
            {
                case VERSION:
                    {
                        LoadCurrent(r);
                        break;
                    }
                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + loadedVersion);
            }
        }

        /// <summary>
        /// Yaw applied to Vector3.forward; for example a rotation of 90 gives (1, 0, 0) and 0 gives
        /// (0, 0, 1).
        /// </summary>
        public Vector3 Forward
        {
            get { return Quaternion.Euler(0, rotation, 0) * Vector3.forward; }
        }

        private void LoadCurrent(BinaryReader r)
        {
            // The count is an Int32 because Write stores List.Count as int.
            int count = r.ReadInt32();
            unitsID = new List<uint>(count);
            for (int i = 0; i < count; i++)
                unitsID.Add(r.ReadUInt32());

            position = r.ReadVector2();
            rotation = r.ReadSingle();
        }

        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);
            int count = unitsID.Count;
            w.Write(count);
            for (int i = 0; i < count; i++)
                w.Write(unitsID[i]);

            w.Write(position);
            w.Write(rotation);
        }
    }

    /// <summary>
    /// Complete persistent state of one reinforcement; it is copied whenever it crosses into or out
    /// of a Reinforcement.
    /// </summary>
    public class Data
    {
        private const ushort VERSION = 2;
        /// <summary>
        /// ESide.MaxSize marks "no side chosen yet"; the UnitActionMove constructor replaces it
        /// with the side of the first available spawn point it visits and leaves it unchanged if
        /// none is available.
        /// </summary>
        public ESide side = ESide.MaxSize;
        public List<PrefabUnit> prefabUnits;

        public EMovementMode movementMode;
        public bool useRetreatImage;

        public bool checkMessage;
        public string message;

        public bool isFired;
        /// <summary>
        /// Absolute battle time; both building constructors compute it as the current BattleTime
        /// plus an offset in seconds.
        /// </summary>
        public DateTime fireTime;
        
        public Formation startFormation;
        public Formation targetFormation;
        /// <summary>
        /// Ids of units still on their reinforcement move; it is written, read and copied only when
        /// isFired is true, and is null otherwise.
        /// </summary>
        public List<uint> actionUnits;

        /// <summary>
        /// Builds data from a scene action. Spawn points are walked from the last index to the
        /// first and unavailable ones are skipped, so the side comes from the highest-indexed
        /// available point.
        /// </summary>
        public Data(UnitActionMove action)
        {
            isFired = false;
            fireTime = BattleLogic.instance.BattleTime.AddSeconds(action.FireTime);

            movementMode = action.movement;
            useRetreatImage = action.useRetreatImage;

            ReinforcementSpawnPoint[] spawnPoints = action.spawnPoints;
            prefabUnits = new List<PrefabUnit>(spawnPoints.Length);

            side = ESide.MaxSize;
            for (int i = spawnPoints.Length - 1; i >= 0; i--)
            {
                ReinforcementSpawnPoint sp = spawnPoints[i];
                if (!sp.Available) continue;
                UnitTemplate unit = sp.unit;
                if (side == ESide.MaxSize) side = unit.entity.properties.side;
                sp.AddUnits(prefabUnits);
            }

            targetFormation = new Formation();
            // The target formation sits at the action's transform, and its ids come from every
            // prefab through AddContainsId; the capacity is only a starting size.
            targetFormation.unitsID = new List<uint>(spawnPoints.Length);
            targetFormation.rotation = action.transform.eulerAngles.y;
            targetFormation.position = action.transform.position.ConvertPos();

            for (int i = prefabUnits.Count - 1; i >= 0; i--)
            {
                prefabUnits[i].initData.AddContainsId(targetFormation.unitsID);
            }


            // The start formation is left empty here, so Fire collects no units for start
            // placement when data comes from this constructor.
            startFormation = new Formation();
            startFormation.unitsID = new List<uint>();

            // The player sees the player message and any other side gets the AI message;
            // checkMessage is set only when the chosen text is non-empty.
            message = side == RuntimeVars.playerSide ? action.playerMessage : action.aiMessage;
            checkMessage = !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Builds data from code. Null formations are replaced with empty ones because Write and
        /// Fire dereference both. The side is read from prefabUnits[0], so the list needs at least
        /// one entry.
        /// </summary>
        public Data(List<PrefabUnit> prefabUnits, float fireTime, Formation startFormation, Formation targetFormation, string message)
        {
            isFired = false;
            this.fireTime = BattleLogic.instance.BattleTime.AddSeconds(fireTime);

            if (startFormation == null)
            {
                startFormation = new Formation();
                startFormation.unitsID = new List<uint>();
            }
            this.startFormation = startFormation;

            if (targetFormation == null)
            {
                targetFormation = new Formation();
                targetFormation.unitsID = new List<uint>();
            }
            this.targetFormation = targetFormation;

            movementMode = EMovementMode.Default;
            useRetreatImage = false;

            this.prefabUnits = prefabUnits;
            side = prefabUnits[0].initData.side;

            this.message = message;
            checkMessage = !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Deep copy: every prefab and both formations are rebuilt, and actionUnits is copied only
        /// when fired, which matches how Write and LoadCurrent treat it.
        /// </summary>
        public Data(Data cloneObject)
        {
            int count = cloneObject.prefabUnits.Count;
            prefabUnits = new List<PrefabUnit>(count);
            for (int i = 0; i < count; i++)
            {
                prefabUnits.Add(new PrefabUnit(cloneObject.prefabUnits[i]));
            }

            movementMode = cloneObject.movementMode;
            useRetreatImage = cloneObject.useRetreatImage;
            side = cloneObject.side;

            checkMessage = cloneObject.checkMessage;
            message = cloneObject.message;

            isFired = cloneObject.isFired;
            fireTime = cloneObject.fireTime;

            startFormation = new Formation(cloneObject.startFormation);
            targetFormation = new Formation(cloneObject.targetFormation);

            if (isFired)
            {
                count = cloneObject.actionUnits.Count;
                actionUnits = new List<uint>(count);
                for (int i = 0; i < count; i++)
                {
                    actionUnits.Add(cloneObject.actionUnits[i]);
                }
            }
        }

        public Data(BinaryReader r)
        {
            ushort loadedVersion = r.ReadUInt16();
            switch (loadedVersion)
            {
                case VERSION:
                    {
                        LoadCurrent(r);
                        break;
                    }
                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + loadedVersion);
            }
        }

        /// <summary>
        /// Linear search from the end; returns null when no prefab has the id.
        /// </summary>
        public PrefabUnit GetPrefabUnit(uint id)
        {
            for (int i = prefabUnits.Count - 1; i >= 0; i--)
            {
                PrefabUnit unit = prefabUnits[i];
                if (unit.initData.id == id) return unit;
            }
            return null;
        }

        /// <summary>
        /// Mirrors Write: prefabs, movement mode and side as Int32, message flag and text, fired
        /// flag, fireTime as ticks, both formations, then actionUnits only if fired.
        /// </summary>
        private void LoadCurrent(BinaryReader r)
        {
            int count = r.ReadInt32();
            prefabUnits = new List<PrefabUnit>(count);
            for (int i = 0; i < count; i++)
                prefabUnits.Add(new PrefabUnit(r));

            movementMode = (EMovementMode)r.ReadInt32();
            useRetreatImage = r.ReadBoolean();
            side = (ESide)r.ReadInt32();

            checkMessage = r.ReadBoolean();
            message = r.ReadString();

            isFired = r.ReadBoolean();
            fireTime = new DateTime(r.ReadInt64());

            startFormation = new Formation(r);
            targetFormation = new Formation(r);
            if (isFired)
            {
                count = r.ReadInt32();
                actionUnits = new List<uint>(count);
                for (int i = 0; i < count; i++)
                {
                    actionUnits.Add(r.ReadUInt32());
                }
            }
        }

        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);

            int count = prefabUnits.Count;
            w.Write(count);
            for (int i = 0; i < count; i++)
                prefabUnits[i].Write(w);

            w.Write((int)movementMode);
            w.Write(useRetreatImage);
            w.Write((int)side);

            w.Write(checkMessage);
            w.Write(message);
            
            w.Write(isFired);
            w.Write(fireTime.Ticks);

            startFormation.Write(w);
            targetFormation.Write(w);
            if (isFired)
            {
                count = actionUnits.Count;
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    w.Write(actionUnits[i]);
                }
            }
        }
    }

    /// <summary>
    /// checkDelay starts at 0, so the first Update runs its check at once.
    /// </summary>
    private Data data;
    private float checkDelay = 0;
    private List<ActionUnit> actionUnits;

    /// <summary>
    /// Registers with the tracker and keeps a private copy of data. When the data was saved after
    /// firing, the move actions are rebuilt: each pending id is resolved to its live unit and
    /// prefab, artillery limbers again if set, and a new ReinforcementMove targets the saved
    /// targetPosition.
    /// </summary>
    public Reinforcement(Data data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this);

        this.data = new Data(data);

        if (data.isFired)
        {
            int count = data.actionUnits.Count;
            actionUnits = new List<ActionUnit>(count);
            for (int i = 0; i < count; i++)
            {
                uint ID = data.actionUnits[i];
                var unit = UnitManager.instance.GetUnit(ID);
                var prefabUnit = data.GetPrefabUnit(ID);

                if (prefabUnit.enableLimbering)
                {
                    var artillery = unit as ArtilleryModel;
                    if (artillery != null)
                    {
                        artillery.StartInstantLimbering();
                    }
                }

                var action = Planner.instance.ReinforcementMove(unit, prefabUnit.targetPosition, data.targetFormation.rotation, data.movementMode);
                action.onActionComplete += OnReinforcementMoveFinished;

                actionUnits.Add(new ActionUnit { action = action, model = unit });
            }
        }
    }

    /// <summary>
    /// Unsubscribes from every action so a later completion cannot call back into a removed
    /// reinforcement, then drops the list.
    /// </summary>
    public void Destroy()
    {
        if (actionUnits != null)
        {
            for (int i = actionUnits.Count - 1; i >= 0; i--)
            {
                actionUnits[i].action.onActionComplete -= OnReinforcementMoveFinished;
            }

            actionUnits = null;
        }
    }

    /// <summary>
    /// The check runs once the countdown reaches zero and then resets it to 5; with a deltaTime of
    /// 0.02 that is once per 250 calls. Before firing it compares fireTime, and after firing only
    /// the message check repeats.
    /// </summary>
    public void Update()
    {
        checkDelay -= RuntimeVars.deltaTime;

        if (checkDelay > 0) return;
        checkDelay = 5;

        if (data.isFired)
        {
            if (data.checkMessage) CheckMessage();
        }
        else if (data.fireTime <= BattleLogic.instance.BattleTime)
        {
            Fire();
        }
    }

    /// <summary>
    /// Drops prefab entries whose id UnitManager.GetContainsUnit already resolves to a unit, so
    /// Fire does not create that unit again. The loop runs backwards so RemoveAt does not skip
    /// entries.
    /// </summary>
    private void RemoveSpawnedUnits()
    {
        for (int i = data.prefabUnits.Count - 1; i >= 0; i--)
        {
            var spawnedUnit = data.prefabUnits[i];
            var unit = UnitManager.instance.GetContainsUnit(spawnedUnit.initData.id);

            if (unit == null) continue;

            Debug.Log("Unit <color=yellow>" + unit + "</color> removed from reinforcement");
            data.prefabUnits.RemoveAt(i);
        }
    }

    /// <summary>
    /// Returns true only when the id is non-empty and the fortification exists, is unoccupied,
    /// supports the unit and has Hp above zero; in that case the unit takes it.
    /// </summary>
    private bool ApplyFortification(UnitModel unit, string fortificationId)
    {
        if (string.IsNullOrEmpty(fortificationId)) return false;

        var fortification = FortificationsManager.instance.GetFortification(fortificationId);
        if (fortification == null || fortification.assignedUnit != null || !fortification.IsSupported(unit) || fortification.Hp <= 0) return false;

        unit.TakeFortification(fortification);

        return true;
    }

    public void Fire()
    {
        // If every prefab was removed, the reinforcement unregisters itself without ever setting
        // isFired.
        RemoveSpawnedUnits();

        int count = data.prefabUnits.Count;
        if (count <= 0)
        {
            ReinforcementsController.instance.RemoveReinforcement(this);
            return;
        }

        data.isFired = true;
        // The live list is created before the formation callbacks, because InitUnitTarget appends
        // to it.
        actionUnits = new List<ActionUnit>(count);

        List<UnitModel> units = new List<UnitModel>(count);
        List<UnitModel> targetUnits = new List<UnitModel>(count);

        for (int i = 0; i < count; i++)
        {
            var unitData = data.prefabUnits[i];

            UnitModelInitData init = unitData.initData;
            UnitModel unit = UnitManager.instance.CreateUnit(init);
            if (unit.side == RuntimeVars.playerSide)
            {
                BattleUIController.instance.pages.general.OnUnitEnterToBattle(unit);
            }

            if (unitData.enableLimbering && unit is ArtilleryModel artillery) artillery.StartInstantLimbering();

            // A unit that took a fortification joins neither formation, so it gets no move action
            // and never enters actionUnits.
            if (ApplyFortification(unit, unitData.targetFortification)) continue;

            if (data.startFormation.unitsID.Contains(init.ID)) units.Add(unit);
            if (data.targetFormation.unitsID.Contains(init.ID)) targetUnits.Add(unit);
        }

        // Start placement uses unit and border navmesh areas and only positions units through
        // InitUnitPosition; target placement uses the unit area alone and issues moves through
        // InitUnitTarget.
        var mat = Matrix4x4.TRS(data.startFormation.position.ConvertPos(), Quaternion.Euler(0, data.startFormation.rotation, 0), Vector3.one);
        global::Formation.Default.Init(units, mat, NavMeshArea.UnitAreaMask | NavMeshArea.BorderMask, InitUnitPosition);

        // Recreated before the target formation is set up, because InitUnitTarget adds each moving
        // unit's id to it.
        data.actionUnits = new List<uint>(count);
        mat = Matrix4x4.TRS(data.targetFormation.position.ConvertPos(), Quaternion.Euler(0, data.targetFormation.rotation, 0), Vector3.one);
        global::Formation.Default.Init(targetUnits, mat, NavMeshArea.UnitAreaMask, InitUnitTarget);
    }

    /// <summary>
    /// Converts the 2D formation slot to 3D, snaps it to terrain height, then resets the regiment
    /// dot layout to Idle at the new position.
    /// </summary>
    private void InitUnitPosition(IUnitDataProvider unitData, Vector2 position, Vector2 direction)
    {
        UnitModel unit = (UnitModel)unitData;

        Vector3 pos = position.ConvertPos();
        TerrainController.instance.AdjustHeight(ref pos);
        unit.Position = pos;
        unit.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
    }

    /// <summary>
    /// Saves the slot as the prefab's targetPosition so a reload can reissue the same move, then
    /// tracks the action in both the saved id list and the live list.
    /// </summary>
    private void InitUnitTarget(IUnitDataProvider unitData, Vector2 position, Vector2 direction)
    {
        UnitModel unit = (UnitModel)unitData;
        PrefabUnit unitPrefabData = data.GetPrefabUnit(unit.id);
        unitPrefabData.targetPosition = position;
        var action = Planner.instance.ReinforcementMove(unit, position, data.targetFormation.rotation, data.movementMode);
        action.onActionComplete += OnReinforcementMoveFinished;

        data.actionUnits.Add(unit.id);
        actionUnits.Add(new ActionUnit { action = action, model = unit });
    }

    /// <summary>
    /// Runs for completed and canceled moves alike: removes the first live entry with the unit's id
    /// and the id from the saved list, then checks whether everything is done.
    /// </summary>
    private void OnReinforcementMoveFinished(UnitModel unit, bool isCanceled)
    {
        uint id = unit.ID;
        for (int i = actionUnits.Count - 1; i >= 0; i--)
        {
            if (actionUnits[i].model.ID == id)
            {
                actionUnits.RemoveAt(i);
                break;
            }
        }
        data.actionUnits.Remove(id);
        CheckFinished();
    }

    private string GetNotificationImage()
    {
        if(data.useRetreatImage) return "Retreat";

        return "Reinforcements";
    }

    /// <summary>
    /// Dead units are skipped. An alive but invalid unit keeps the message pending. Player units
    /// announce at once at the unit's position. Other sides announce only once the unit's
    /// VisibleToEnemy is set. Only one notification is sent.
    /// </summary>
    private void CheckMessage()
    {
        // Stays false when no tracked unit is alive, in which case the message is dropped so the
        // reinforcement can still finish.
        bool anyContains = false;

        for (int i = data.prefabUnits.Count - 1; i >= 0; i--)
        {
            var spawnedUnit = data.prefabUnits[i];
            var unit = UnitManager.instance.GetContainsUnit(spawnedUnit.initData.id);

            if (!unit.IsAlive) continue;
            anyContains = true;
            if (!unit.IsValid) continue;

            if (data.side == RuntimeVars.playerSide)
            {
                BattleUIController.instance.pages.general.notificationPanel.AddNotification(data.side, data.message, unit.PositionV2, GetNotificationImage());
                data.checkMessage = false;
                CheckFinished();
                break;
            }
            else
            {
                if (unit.flags[(int)EUnitState.VisibleToEnemy])
                {
                    BattleUIController.instance.pages.general.notificationPanel.AddNotification(data.side, data.message, unit.PositionV2, GetNotificationImage());
                    data.checkMessage = false;
                    CheckFinished();
                    break;
                }
            }
        }

        if (!anyContains)
        {
            data.checkMessage = false;
            CheckFinished();
        }
    }

    /// <summary>
    /// Removal needs both the message handled and no move pending; for example, with two of three
    /// units arrived the reinforcement stays registered.
    /// </summary>
    public void CheckFinished()
    {
        if (!data.checkMessage && actionUnits.Count <= 0)
        {
            ReinforcementsController.instance.RemoveReinforcement(this);
        }
    }

    /// <summary>
    /// Looks up init data by unit id across this reinforcement's prefabs; inside the loop the local
    /// name data hides the field.
    /// </summary>
    public UnitModelInitData GetContainsUnit(uint unitId)
    {
        var prefabUnits = data.prefabUnits;
        for (int i = prefabUnits.Count - 1; i >= 0; i--)
        {
            var prefab = prefabUnits[i];
            var data = prefab.initData;
            if (data.id == unitId) return data;
        }
        return null;
    }

    /// <summary>
    /// Returns a copy, so a saved snapshot is not changed by later progress.
    /// </summary>
    public Data GetData()
    {
        return new Data(data);
    }
}
