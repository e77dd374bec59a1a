/*
 * Runs a battle as an ordered chain of missions. Init picks the starting mission index from the
 * start mode: a saved game, multi-day data, or zero. A fresh mission is prepared by
 * InitCurrentMission() and started by RunCurrentMission. A saved mission is prepared and started
 * in one step by InitCurrentMission(Data). After that, ManualUpdate re-checks the mission state
 * whenever the dirty flag is set, and FinishMission either ends the battle or moves to the next
 * mission. Along the way the code reads and writes shared fields such as currentMissionIndex,
 * activeMission, playerCorps, actions and the deployment spawn points, and Data turns this state
 * into a binary snapshot and back.
 */
using GOAP;
using GOAP.AI;
using Save;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UI.Battle.General;
using UnityEngine;
using Random = UnityEngine.Random;

public class MissionManager : MonoBehaviour
{
    /// <summary>
    /// Fixes the length of playerCorps, so Data always writes this many corps ids from a live
    /// manager.
    /// </summary>
    public const int MaxPlayerCorps = 11;

    /// <summary>
    /// Check compares this value with the version stored in saved or multi-day Data and throws on
    /// any mismatch, so raising it makes older data for this battle unloadable.
    /// </summary>
    [Tooltip("Increase this number to restart saved games with this battle")]
    [SerializeField]
    private ushort version;

    /// <summary>
    /// Ordered list of missions; currentMissionIndex points into it, and Data saves each mission's
    /// state by its position here.
    /// </summary>
    public MissionDefinition[] missions;
    /// <summary>
    /// CalcBattleResult scans these goals in array order and returns the result of the first one
    /// whose State is true.
    /// </summary>
    public Goal[] battleObjectives;
    public GameObject deploymentMap;

    /// <summary>
    /// When true, CheckNoUnitsDefeat always returns false, so losing all counted player units no
    /// longer forces a Defeat result.
    /// </summary>
    [SerializeField] private bool ignoreNoUnitsDefeat;

    /// <summary>
    /// Stays -1 until Init assigns it; while it is -1, CurrentMission and GetData throw
    /// IndexOutOfRangeException.
    /// </summary>
    private int currentMissionIndex = -1;
    /// <summary>
    /// Set by both InitCurrentMission overloads and reset to null by Deactivate; ManualUpdate and
    /// RunCurrentMission use it without a null check.
    /// </summary>
    private MissionDefinition activeMission;
    /// <summary>
    /// Holds battle actions carried across missions of the same day: FinishMission adds
    /// BattleController's actions or clears them at the end of a day, and InitCurrentMission asks
    /// them to restore.
    /// </summary>
    private Actions actions = new Actions();

    /// <summary>
    /// A slot's index is the corps index that CorpsSpawnArea.corpsIndex is matched against, and
    /// null slots are skipped during deployment; InitSavedGame refills the slots from saved ids.
    /// </summary>
    [NonSerialized] public CorpsController[] playerCorps = new CorpsController[MaxPlayerCorps];

    /// <summary>
    /// Only ManualUpdate reads this flag; it re-evaluates the mission once and then clears the
    /// flag.
    /// </summary>
    private bool isMissionStateDurty;

    /// <summary>
    /// Battle time, taken from BattleLogic.TimeSinceBattleStart, at which the current mission
    /// began; TimeSinceMissionStart is measured from it.
    /// </summary>
    private float missionStartTime;
    /// <summary>
    /// Filled only by AddCampaignUnits, which must run before DeployCorps or DeployArmy ask for
    /// points; SelectSpawnPoint removes each point it hands out, so no point is used twice.
    /// </summary>
    private List<SpawnPoint> spawnPointsForDeployment; // points for spawn player-corps and army

    /// <summary>
    /// A goal is met when any OR objective holds and every AND objective holds; an empty list does
    /// not block the other one.
    /// </summary>
    [Serializable]
    public struct Goal
    {
        public EBattleResult result;

        public BattleGoal.Base[] orObjectives;
        public BattleGoal.Base[] andObjectives;

        public bool State
        {
            // Example: OR [false, true] with AND [] gives true; OR [true] with AND [false] gives
            // false; OR [] with AND [true, true] gives true; both lists empty gives false.
            get
            {
                var goalCompleted = false;

                if (orObjectives.Length > 0)
                {
                    for (var idx = orObjectives.Length - 1; idx >= 0; idx -= 1) goalCompleted |= orObjectives[idx].State;
                }

                if (andObjectives.Length > 0)
                {
                    // With no OR objectives the AND fold starts from true, so the result is simply
                    // that all AND objectives hold; otherwise the result is any OR AND all AND.
                    if (orObjectives.Length == 0) goalCompleted = true;

                    for (var idx = andObjectives.Length - 1; idx >= 0; idx -= 1)
                        goalCompleted &= andObjectives[idx].State;
                }

                return goalCompleted;
            }
        }

        /// <summary>
        /// True for any result other than Draw or Victory, for example Defeat.
        /// </summary>
        public bool IsHidden => result != EBattleResult.Draw && result != EBattleResult.Victory;
    }

    /// <summary>
    /// Snapshot of the manager's restorable state, written and read as a binary record whose field
    /// order must stay identical in Write and LoadCurrent.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Format version written first by Write; the reading constructor accepts only this value
        /// and throws NotSupportedVersion for any other.
        /// </summary>
        private const ushort VERSION = 3;

        public int currentMissionIndex;
        public float missionStartTime;
        public MissionDefinition.EState[] missionState;
        public uint[] playerCorps;
        /// <summary>
        /// The battle's own version copied from the manager, not the format version; Check compares
        /// it on load.
        /// </summary>
        public ushort version;
        public byte[] currentMissionData;
        public Actions actions;

        //==============================================================================
        public Data(MissionManager missionManager)
        {
            currentMissionIndex = missionManager.currentMissionIndex;
            missionStartTime = missionManager.missionStartTime;

            var count = missionManager.missions.Length;
            missionState = new MissionDefinition.EState[count];
            for (var idx = 0; idx < count; idx++) missionState[idx] = missionManager.missions[idx].state;

            count = missionManager.playerCorps.Length;
            playerCorps = new uint[count];
            for (var idx = 0; idx < count; idx++)
            {
                var corps = missionManager.playerCorps[idx];
                // uint.MaxValue marks an empty corps slot; InitSavedGame turns it back into null.
                playerCorps[idx] = corps == null ? uint.MaxValue : corps.id;
            }

            version = missionManager.version;
            currentMissionData = missionManager.CurrentMission.GetData();
            actions = new Actions(missionManager.actions);
        }

        /// <summary>
        /// Copies every array element by element so the clone shares no array with the source.
        /// </summary>
        public Data(Data cloneObject)
        {
            currentMissionIndex = cloneObject.currentMissionIndex;
            missionStartTime = cloneObject.missionStartTime;

            missionState = new MissionDefinition.EState[cloneObject.missionState.Length];
            for (var idx = missionState.Length - 1; idx >= 0; idx -= 1)
                missionState[idx] = cloneObject.missionState[idx];

            playerCorps = new uint[cloneObject.playerCorps.Length];
            for (var idx = playerCorps.Length - 1; idx >= 0; idx -= 1) playerCorps[idx] = cloneObject.playerCorps[idx];

            version = cloneObject.version;
            currentMissionData = new byte[cloneObject.currentMissionData.Length];
            for (var i = currentMissionData.Length - 1; i >= 0; i -= 1)
                currentMissionData[i] = cloneObject.currentMissionData[i];
            actions = new Actions(cloneObject.actions);
        }

        /// <summary>
        /// Reads the format version first and hands off to LoadCurrent only when it equals VERSION.
        /// </summary>
        public Data(BinaryReader r)
        {
            var version = r.ReadUInt16();

            switch (version)
            {
                case VERSION:
                    LoadCurrent(r);
                    break;

                default:
                    throw new NotSupportedVersion("Not supported " + GetType() + " version " + version);
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them; each array is preceded by its Int32
        /// count.
        /// </summary>
        private void LoadCurrent(BinaryReader r)
        {
            currentMissionIndex = r.ReadInt32();
            missionStartTime = r.ReadSingle();

            var count = r.ReadInt32();
            missionState = new MissionDefinition.EState[count];
            for (var idx = 0; idx < count; idx++) missionState[idx] = (MissionDefinition.EState) r.ReadInt32();

            count = r.ReadInt32();
            playerCorps = new uint[count];
            for (var idx = 0; idx < count; idx++) playerCorps[idx] = r.ReadUInt32();

            version = r.ReadUInt16();
            // The mission payload is stored as an Int32 length followed by that many bytes.
            currentMissionData = r.ReadBytes(r.ReadInt32());
            actions = new Actions(r);
        }

        /// <summary>
        /// Layout: UInt16 format version, Int32 index, Single start time, Int32 count plus one
        /// Int32 per mission state, Int32 count plus one UInt32 per corps id, UInt16 battle
        /// version, Int32 length plus the mission bytes, then the actions.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);
            w.Write(currentMissionIndex);
            w.Write(missionStartTime);

            var count = missionState.Length;
            w.Write(count);
            // Mission states are stored as their Int32 enum values.
            for (var idx = 0; idx < count; idx++) w.Write((int) missionState[idx]);
            count = playerCorps.Length;
            w.Write(count);
            for (var idx = 0; idx < count; idx++) w.Write(playerCorps[idx]);
            w.Write(version);
            w.Write(currentMissionData.Length);
            w.Write(currentMissionData);
            actions.Write(w);
        }
    }

    /// <summary>
    /// Copies what deployment needs from a UnitSpawnPoint, because AddCampaignUnits destroys the
    /// source GameObject right after taking the copy.
    /// </summary>
    public class SpawnPoint
    {
        public Vector3 position;
        /// <summary>
        /// Yaw in degrees, taken from eulerAngles.y.
        /// </summary>
        public float rotation;
        public EUnitKind kind;
        /// <summary>
        /// A null or empty string means an unfortified point; SelectSpawnPoint ranks points by this
        /// value.
        /// </summary>
        public string fortification;

        public SpawnPoint(UnitSpawnPoint unitSpawnPoint)
        {
            position = unitSpawnPoint.transform.position;
            rotation = unitSpawnPoint.transform.eulerAngles.y;
            kind = unitSpawnPoint.unit.entity.properties.kind;
            fortification = unitSpawnPoint.Fortification;
        }
    }

    /// <summary>
    /// Raised at the end of InitCurrentMission(Data) and of RunCurrentMission, after the mission
    /// has been activated.
    /// </summary>
    public event Action OnMissionStart;

    //==============================================================================
    public void Init()
    {
        // SavedBattle restores index and corps from the save; the three fresh modes continue a
        // multi-day run or start at the first mission; any other mode throws.
        switch (RuntimeVars.startMode)
        {
            case EStartMode.SavedBattle:
                InitSavedGame();
                break;

            case EStartMode.CampaignBattle:
            case EStartMode.HistoricalBattle:
            case EStartMode.OwnBattle:
                if (MultiDayController.instance != null)
                    InitMultiDay();
                else
                    currentMissionIndex = 0;
                // Only the fresh-start modes reach this point, with CurrentMission already valid.
                if (CurrentMission.resetUnitPosition) BattleController.instance.ResetSpawnedState();
                break;

            default:
                throw new Exception("Unknown start mode " + RuntimeVars.startMode);
        }
    }

    /// <summary>
    /// Copies the stored mission index and states, then applies previous-day corps to each mission
    /// from the current one up to and including the first finishDay mission. Example: index 2 with
    /// finishDay set on mission 3 applies to missions 2 and 3.
    /// </summary>
    private void InitMultiDay()
    {
        var multiDayData = MultiDayController.instance.data.missionManagerData;
        Check(multiDayData);
        currentMissionIndex = multiDayData.currentMissionIndex;
        // Check has already confirmed that both arrays have the same length.
        for (var idx = missions.Length - 1; idx >= 0; idx -= 1) missions[idx].state = multiDayData.missionState[idx];

        // spawn president corps if needed
        for (var idx = currentMissionIndex; idx < missions.Length; idx += 1)
        {
            PreviousDayCorps.Apply(missions[idx].gameObject);
            if (missions[idx].finishDay) break;
        }
    }

    /// <summary>
    /// Throws if the battle version or the mission count differs from the stored data, so the state
    /// copies in the callers never index past an array.
    /// </summary>
    private void Check(Data data)
    {
        if (data.version != version) throw new Exception("Saved mission version=" + data.version + " actual=" + version);

        if (missions.Length != data.missionState.Length)
            throw new Exception("Saved missions count=" + data.missionState.Length + " actual=" + missions.Length);
    }

    /// <summary>
    /// Restores the mission index and states, rebuilds player corps slots from saved ids through
    /// ArmyOrderController, and adds the saved actions.
    /// </summary>
    private void InitSavedGame()
    {
        var data = RuntimeVars.savedGame.battle.missionManagerData;
        Check(data);
        currentMissionIndex = data.currentMissionIndex;
        for (var idx = missions.Length - 1; idx >= 0; idx -= 1) missions[idx].state = data.missionState[idx];

        for (var idx = data.playerCorps.Length - 1; idx >= 0; idx -= 1)
        {
            var corpsID = data.playerCorps[idx];
            // Each saved id goes back into the slot with the same index, and the sentinel restores
            // an empty slot.
            playerCorps[idx] = corpsID == uint.MaxValue
                ? null
                : ArmyOrderController.instance.GetCorps(RuntimeVars.playerSide, corpsID);
        }

        actions.Add(data.actions);
    }

    /// <summary>
    /// Prepares and starts a mission from a saved game in one step: units and reinforcements come
    /// from the save, the start time is restored rather than taken from the clock, and the mission
    /// is activated with its saved bytes.
    /// </summary>
    public void InitCurrentMission(Data data)
    {
        Debug.Log("Init mission <color=yellow>" + currentMissionIndex + " - " + missions[currentMissionIndex].name +
                  "</color>");
        activeMission = CurrentMission;
        missionStartTime = data.missionStartTime;
        TerrainModifiersManager.instance.SetLevel(activeMission.GetComponent<LevelSettings>());

        FortificationsManager.instance.UpdateList(activeMission.aiFortifications);
        // The fortification list is updated before the mission refreshes its own fortifications.
        activeMission.UdpateFortifications();

        // Makes the first ManualUpdate after loading evaluate the mission state.
        isMissionStateDurty = true;

        AddSavedUnits();
        MapPoint.Manager.UpdateList();
        BattleUIController.instance.pages.general.Mode = RootController.EMode.Battle;

        BattleLogic.instance.GameSpeed = 5f;
        activeMission.Activate(data.currentMissionData);

        BattleUIController.instance.CurrentPage = BattleUIController.EPage.General;
        if (OnMissionStart != null) OnMissionStart();
    }

    /// <summary>
    /// Prepares a fresh mission and ends on the cut-scene page; RunCurrentMission must follow to
    /// activate it. Leftover units are archived, the clock and level are set, unit actions are
    /// cancelled, new units are spawned, and AI objectives that lie outside the field are dropped.
    /// </summary>
    public void InitCurrentMission()
    {
        GameInputController.instance.ResetSelection();
        BattleUIController.instance.pages.general.topPanel.goalsPanel.Clear();

        // Units that cannot move on, and units outside the field bounds, are archived as
        // BattleUnit in BattleController before they are removed.
        RemoveDeadUnits();
        RemoveOutGameFieldBoundsUnits();
        CommanderManager.instance.CleanupGoals();
        ReinforcementsController.instance.Clear();
        Debug.Log("Init mission <color=yellow>" + currentMissionIndex + " - " + missions[currentMissionIndex].name +
                  "</color>");
        activeMission = CurrentMission;
        if (activeMission.overrideTime) BattleLogic.instance.BattleTime = activeMission.missionStartTime.GetDateTime;
        // Example: with TimeSinceBattleStart at 120 the start time becomes 119.999, so
        // TimeSinceMissionStart already reads 0.001 right away.
        missionStartTime = BattleLogic.instance.TimeSinceBattleStart - 0.001f; // fix equals float numbers error
        TerrainModifiersManager.instance.SetLevel(activeMission.GetComponent<LevelSettings>());

        // Second out-of-bounds pass, run after the new mission's LevelSettings have been applied.
        RemoveOutGameFieldBoundsUnits();

        if (activeMission.resetMoraleAndRefuelAmmunition)
            BattleController.instance.ResetMoraleAndRefuelAmmunition();

        FortificationsManager.instance.UpdateList(activeMission.aiFortifications);
        activeMission.UdpateFortifications();
        var units = UnitManager.instance.units;
        // Every live unit drops its current actions, and units in the Shutter state are handed to
        // Planner.Shutter again.
        for (var idx = UnitManager.instance.unitsCount - 1; idx >= 0; idx -= 1)
        {
            var unit = units[idx];
            unit.CancelActions();
            if (unit.State(EUnitState.Shutter)) Planner.instance.Shutter(unit);
        }

        isMissionStateDurty = true;

        AddUnits();
        MapPoint.Manager.UpdateList();
        // Deploys automatically only when manual deployment is unavailable; otherwise
        // RunCurrentMission deploys, so exactly one of the two paths runs in these modes.
        if (RuntimeVars.startMode == EStartMode.CampaignBattle || RuntimeVars.startMode == EStartMode.OwnBattle)
            if (!CurrentMission.IsManualDeploymentAvailable)
            {
                DeployCorps();
                DeployArmy();
            }

        // Fix AI
        var commandersRemoveObjectives = new Dictionary<Commander, IObjectAI>();
        // Attack objectives whose position lies outside the field are destroyed and their points
        // recorded per commander. Defense frontlines of units whose initial position is outside
        // the field are collected without duplicates.
        var removingFrontlines = new List<GameInputFormationLine>();
        for (var unitIdx = 0; unitIdx < UnitManager.instance.unitsCount; unitIdx += 1)
        {
            var unit = units[unitIdx];
            if (unit.aiData == null) continue;

            if (unit.aiData.attackObjective != null &&
                !TerrainController.instance.InGameFieldBounds(unit.aiData.attackObjective.Position))
            {
                commandersRemoveObjectives[unit.aiData.commander] = unit.aiData.attackObjective.ObjectivePoint;
                unit.aiData.attackObjective.Destroy();
                unit.aiData.attackObjective = null;
            }

            if (unit.aiData.defenseFrontline != null &&
                !TerrainController.instance.InGameFieldBounds(unit.initialPos) &&
                !removingFrontlines.Contains(unit.aiData.defenseFrontline))
                removingFrontlines.Add(unit.aiData.defenseFrontline);
        }

        // Recorded objective points are removed from their commanders only after the unit scan has
        // finished.
        foreach (var pair in commandersRemoveObjectives)
        {
            var commander = pair.Key;
            var objective = pair.Value;
            commander.RemoveObjective(objective);
        }

        // Every unit that shares a removed frontline has it hidden and cleared, not just the unit
        // that triggered the removal.
        foreach (var line in removingFrontlines)
            for (var unitIdx = 0; unitIdx < UnitManager.instance.unitsCount; unitIdx += 1)
            {
                var unit = units[unitIdx];
                if (unit.aiData != null && unit.aiData.defenseFrontline == line)
                {
                    unit.aiData.defenseFrontline.HideLine();
                    unit.aiData.defenseFrontline = null;
                }
            }

        actions.TryToRestore();
        BattleUIController.instance.CurrentPage = BattleUIController.EPage.CutScene;
    }

    /// <summary>
    /// Deploys corps and army here when manual deployment is available, then destroys all
    /// deployment source objects, activates the mission, tears down multi-day data if present, and
    /// raises OnMissionStart.
    /// </summary>
    public void RunCurrentMission()
    {
        if (RuntimeVars.startMode == EStartMode.CampaignBattle || RuntimeVars.startMode == EStartMode.OwnBattle)
            if (CurrentMission.IsManualDeploymentAvailable)
            {
                DeployCorps();
                DeployArmy();
            }

        CorpsSpawnArea.DestroySourceGameObjects();
        CampaignArmySpawnPoint.DestroySourceGameObjects();
        ManualSpawnArea.DestroySourceGameObjects();

        BattleUIController.instance.pages.general.Mode = RootController.EMode.Battle;
        BattleLogic.instance.GameSpeed = 5f;
        activeMission.Activate();
        if (MultiDayController.instance != null) MultiDayController.instance.Destroy();

        if (OnMissionStart != null) OnMissionStart();
    }

    /// <summary>
    /// A no-units defeat wins over every goal; otherwise the first goal whose State is true
    /// decides, and Defeat is the fallback. Example: with goals [Victory: false, Draw: true], the
    /// result is Draw.
    /// </summary>
    private EBattleResult CalcBattleResult()
    {
        if (CheckNoUnitsDefeat()) return EBattleResult.Defeat;
        for (int goalsCount = battleObjectives.Length, goalIdx = 0; goalIdx < goalsCount; goalIdx++)
        {
            var goal = battleObjectives[goalIdx];
            if (goal.State) return goal.result;
        }

        return EBattleResult.Defeat;
    }

    /// <summary>
    /// Reports defeat when no player-side unit remains that counts toward this check; an empty unit
    /// list also counts as defeat.
    /// </summary>
    private bool CheckNoUnitsDefeat()
    {
        if (ignoreNoUnitsDefeat) return false;
        var units = UnitManager.instance.units;
        for (var idx = UnitManager.instance.unitsCount - 1; idx >= 0; idx -= 1)
        {
            var unit = units[idx];
            if (unit.side == RuntimeVars.playerSide && !unit.IgnoreBySideLoseBrigadesMissionGoal) return false;
        }

        return true;
    }

    public float TimeSinceMissionStart => BattleLogic.instance.TimeSinceBattleStart - missionStartTime;

    //==============================================================================
    public void StartNextMission()
    {
        var current = CurrentMission;
        currentMissionIndex += 1;
        if (current.finishDay)
            CampaignController.instance.FinishDayAction();
        else
            InitCurrentMission();
    }

    /// <summary>
    /// Each unit outside the field bounds is archived as BattleUnit in BattleController and then
    /// removed immediately.
    /// </summary>
    private void RemoveOutGameFieldBoundsUnits()
    {
        var units = UnitManager.instance.units;
        for (var idx = UnitManager.instance.unitsCount - 1; idx >= 0; idx -= 1)
        {
            var unit = units[idx];
            if (!TerrainController.instance.InGameFieldBounds(unit.Position))
            {
                BattleController.instance.AddUnit(new BattleUnit(unit));
                UnitManager.instance.RemoveUnitImmediate(unit);
            }
        }
    }

    /// <summary>
    /// Scans aliveAndDeads rather than units, so dead units are archived and removed here too.
    /// </summary>
    private void RemoveDeadUnits()
    {
        var units = UnitManager.instance.aliveAndDeads;
        for (var idx = UnitManager.instance.aliveAndDeadsCount - 1; idx >= 0; idx -= 1)
        {
            var unit = units[idx];
            if (!unit.CanTransitToNextMission)
            {
                BattleController.instance.AddUnit(new BattleUnit(unit));
                UnitManager.instance.RemoveUnitImmediate(unit);
            }
        }
    }

    /// <summary>
    /// Spawns ships and trains, then the BattleController units inside the field, then the
    /// mission's own units. SavedBattle is not handled here and throws; saved games go through
    /// InitCurrentMission(Data).
    /// </summary>
    private void AddUnits()
    {
        switch (RuntimeVars.startMode)
        {
            case EStartMode.CampaignBattle:
            case EStartMode.OwnBattle:
                AddShips();
                AddTrains();
                BattleController.instance.SpawnUnitsInGameFieldBounds();
                AddCampaignUnits();
                break;

            case EStartMode.HistoricalBattle:
                AddShips();
                AddTrains();
                BattleController.instance.SpawnUnitsInGameFieldBounds();
                AddHistoricalUnits();
                break;

            default:
                throw new Exception("Unknown start mode " + RuntimeVars.startMode);
        }
    }

    private void AddTrains()
    {
        var trains = CurrentMission.GetComponentsInChildren<TrainView>();
        for (var idx = trains.Length - 1; idx >= 0; idx -= 1)
        {
            var train = trains[idx];
            var trainInitData = new TrainModelInitData(train);
            UnitManager.instance.CreateTrain(train, trainInitData);
        }
    }

    private void AddShips()
    {
        var ships = CurrentMission.GetComponentsInChildren<ShipView>();
        for (var idx = ships.Length - 1; idx >= 0; idx -= 1)
        {
            var ship = ships[idx];
            var initData = new ShipModelInitData(ship);
            UnitManager.instance.CreateShip(ship, initData);
        }
    }

    /// <summary>
    /// Creates each available spawn point's unit and destroys every spawn point, then turns move
    /// actions with prefab units into reinforcements. It also destroys corps, army and manual spawn
    /// sources, since historical battles do not use them.
    /// </summary>
    private void AddHistoricalUnits()
    {
        var unitSpawners = CurrentMission.GetComponentsInChildren<UnitSpawnPoint>();
        for (var idx = unitSpawners.Length - 1; idx >= 0; idx -= 1)
        {
            var historicalUnitSpawnPoint = unitSpawners[idx];
            if (historicalUnitSpawnPoint.Available)
                historicalUnitSpawnPoint.CreateHistoricalUnit();
            Destroy(historicalUnitSpawnPoint.gameObject);
        }

        var reinforcementsController = CurrentMission.GetComponentsInChildren<UnitActionMove>();
        for (var idx = reinforcementsController.Length - 1; idx >= 0; idx -= 1)
        {
            var reinforcementsAction = reinforcementsController[idx];
            var data = new Reinforcement.Data(reinforcementsAction);
            if (data.prefabUnits.Count > 0) ReinforcementsController.instance.CreateReinforcement(data);
        }

        ReinforcementsController.DestroySourceGameObjects();
        CorpsSpawnArea.DestroySourceGameObjects();
        CampaignArmySpawnPoint.DestroySourceGameObjects();
        ManualSpawnArea.DestroySourceGameObjects();
    }

    /// <summary>
    /// Available spawn points create their units, and player-side units marked
    /// availableAfterCampaign are saved in camp first. Unavailable player-side points become
    /// deployment slots for DeployCorps and DeployArmy, while unavailable enemy points are simply
    /// destroyed.
    /// </summary>
    private void AddCampaignUnits()
    {
        var unitSpawnPoints = CurrentMission.GetComponentsInChildren<UnitSpawnPoint>();
        spawnPointsForDeployment = new List<SpawnPoint>();
        for (var idx = unitSpawnPoints.Length - 1; idx >= 0; idx -= 1)
        {
            var unitSpawnPoint = unitSpawnPoints[idx];
            if (unitSpawnPoint.Available)
            {
                if (unitSpawnPoint.unit.entity.properties.side == RuntimeVars.playerSide &&
                    unitSpawnPoint.availableAfterCampaign) unitSpawnPoint.unit.SaveInCamp();
                unitSpawnPoint.CreateHistoricalUnit();
            }
            else if (unitSpawnPoint.unit.entity.properties.side == RuntimeVars.playerSide)
            {
                spawnPointsForDeployment.Add(new SpawnPoint(unitSpawnPoint));
            }

            Destroy(unitSpawnPoint.gameObject);
        }

        var reinforcementsController = CurrentMission.GetComponentsInChildren<UnitActionMove>();
        for (var idx = reinforcementsController.Length - 1; idx >= 0; idx -= 1)
        {
            var reinforcementsAction = reinforcementsController[idx];
            // Player-side reinforcement spawn points that are available and marked
            // availableAfterCampaign save their unit in camp before the reinforcement data is
            // built.
            if (reinforcementsAction.Side == RuntimeVars.playerSide)
            {
                var spawnPoints = reinforcementsAction.spawnPoints;
                for (var spIdx = spawnPoints.Length - 1; spIdx >= 0; spIdx -= 1)
                {
                    var sp = spawnPoints[spIdx];
                    if (sp.Available && sp.availableAfterCampaign) sp.unit.SaveInCamp();
                }
            }

            var data = new Reinforcement.Data(reinforcementsAction);
            if (data.prefabUnits.Count > 0) ReinforcementsController.instance.CreateReinforcement(data);
        }

        ReinforcementsController.DestroySourceGameObjects();
    }

    /// <summary>
    /// For each non-null corps slot, from last to first, builds that corps' units and feeds them to
    /// its spawn areas in fireTime order. Each area gets a share of the corps and becomes one
    /// reinforcement.
    /// </summary>
    public void DeployCorps() // need to spawn corps witch no Reinforcement
    {
        var corpsSendersPoints = CurrentMission.GetComponentsInChildren<CorpsSpawnArea>();
        if (corpsSendersPoints.Length <= 0) return;

        var corpsUnits = new List<UnitModelInitData>(); // We need many copies of initData

        // Placeholder only; it is replaced for each corps before use.
        var sortedCorpsSendersPoints = new CorpsSpawnArea[0];
        UnitModelInitData corpsInitData;
        int currentBrigadesWithRecons;
        Reinforcement.PrefabUnit reinforcementUnit;

        for (var currentCorpsIndex = playerCorps.Length - 1; currentCorpsIndex >= 0; currentCorpsIndex -= 1)
        {
            // create local copy
            var currentCorps = playerCorps[currentCorpsIndex];
            if (currentCorps == null) continue;
            sortedCorpsSendersPoints = corpsSendersPoints.Where(a => a.corpsIndex == currentCorpsIndex)
                .OrderBy(a => a.fireTime)
                .ToArray();

            corpsUnits.Clear();
            BattleController.instance.CreateCorps(currentCorps, corpsUnits);
            currentBrigadesWithRecons = 0;
            // A division counts as the number of its brigades, and any other unit counts as one,
            // giving the base for each area's quota.
            for (var i = corpsUnits.Count - 1; i >= 0; i -= 1)
            {
                var divisionInitData = corpsUnits[i] as DivisionModelInitData;
                if (divisionInitData != null)
                    currentBrigadesWithRecons += divisionInitData.brigades.Count;
                else
                    currentBrigadesWithRecons += 1;
            }

            var sortedSpawnPoints = new List<SpawnPoint>(30);

            foreach (var sender in sortedCorpsSendersPoints)
            {
                // Areas with useSpamPoints draw on the deployment points inside them; otherwise
                // the list is empty, so every unit spawns at the area's transform.
                if (sender.useSpamPoints)
                    GetSpawnPointsInArea(sender.transform, sortedSpawnPoints);
                else
                    sortedSpawnPoints.Clear();

                var resultReinforcementUnits = new List<Reinforcement.PrefabUnit>(corpsUnits.Count);
                var resultUnitIds = new List<uint>(corpsUnits.Count);
                var currentAssignedUnitsLength = 0;

                // Enforce support columns
                if (sender.enforceSupply)
                    for (var corpsIndex = corpsUnits.Count - 1; corpsIndex >= 0; corpsIndex -= 1)
                    {
                        corpsInitData = corpsUnits[corpsIndex];
                        if (corpsInitData.Kind != EUnitKind.Supply) continue;

                        reinforcementUnit = new Reinforcement.PrefabUnit {initData = corpsInitData, enableLimbering = false};
                        // When no spawn point is found, the unit is placed at the area and its id
                        // joins the leave formation; units that do get a point are placed by
                        // AssignSpawnPoint and are not listed.
                        if (!SelectSpawnPoint(sortedSpawnPoints, reinforcementUnit))
                        {
                            reinforcementUnit.initData.position = sender.transform.position;
                            reinforcementUnit.initData.rotation = sender.transform.eulerAngles.y;
                            resultUnitIds.Add(reinforcementUnit.initData.ID);
                        }

                        resultReinforcementUnits.Add(reinforcementUnit);
                        corpsUnits.RemoveAt(corpsIndex);

                        currentAssignedUnitsLength += 1;
                    }


                // Example: count 0.5 with 10 brigades gives 5, clamped to range; with range (2, 4)
                // the quota becomes 4.
                var unitsCountToSpawn = Mathf.RoundToInt(Mathf.Clamp(sender.count * currentBrigadesWithRecons,
                    sender.range.x, sender.range.y));
                while (corpsUnits.Count > 0 && currentAssignedUnitsLength < unitsCountToSpawn)
                {
                    corpsInitData = corpsUnits[0];
                    reinforcementUnit = new Reinforcement.PrefabUnit {initData = corpsInitData, enableLimbering = false};
                    if (!SelectSpawnPoint(sortedSpawnPoints, reinforcementUnit))
                    {
                        corpsInitData.position = sender.transform.position;
                        corpsInitData.rotation = sender.transform.eulerAngles.y;
                        resultUnitIds.Add(corpsInitData.ID);
                    }

                    resultReinforcementUnits.Add(reinforcementUnit);
                    corpsUnits.RemoveAt(0);
                    // Larger units use more of the quota, so the last unit can overshoot it.
                    // Example: quota 5, 4 slots used, a 2-slot unit brings the total to 6 and the
                    // loop stops.
                    currentAssignedUnitsLength += corpsInitData.SpawnSlotsCount;
                }

                if (resultReinforcementUnits.Count > 0)
                {
                    Reinforcement.Formation leaveFormation =
                        new Reinforcement.Formation
                        {
                            unitsID = resultUnitIds, position = sender.transform.position.ConvertPos(),
                            rotation = sender.transform.rotation.eulerAngles.y
                        };

                    Reinforcement.Formation deployFormation;
                    // A deploy formation is built only when the area has a target and no spawn
                    // points; every unit's contained ids are added to it.
                    if (sender.target != null && !sender.useSpamPoints)
                    {
                        deployFormation =
                            new Reinforcement.Formation
                            {
                                unitsID = new List<uint>(), position = sender.target.position.ConvertPos(),
                                rotation = sender.target.eulerAngles.y
                            };
                        for (var k = resultReinforcementUnits.Count - 1; k >= 0; k -= 1)
                            resultReinforcementUnits[k].initData.AddContainsId(deployFormation.unitsID);
                    }
                    else
                    {
                        deployFormation = null;
                    }

                    var data = new Reinforcement.Data(resultReinforcementUnits, sender.fireTime, leaveFormation,
                        deployFormation, sender.Message);
                    ReinforcementsController.instance.CreateReinforcement(data);
                }
            }

            // Unity's Destroy takes effect at the end of the frame, so later corps iterations can
            // still read these areas.
            for (var i = corpsSendersPoints.Length - 1; i >= 0; i -= 1) Destroy(corpsSendersPoints[i].gameObject);
        }
    }

    /// <summary>
    /// Preference: the first point of the same kind with a fortification, then the first of that
    /// kind without one, then the first of any other kind without one. Fortified points of another
    /// kind are never picked. Example: [Infantry fortified, Cavalry open] for a Cavalry unit picks
    /// index 1.
    /// </summary>
    private bool SelectSpawnPoint(List<SpawnPoint> spawnPoints, Reinforcement.PrefabUnit reinforcementUnit)
    {
        var selectedIndex = -1;
        var kindIdx = -1;
        var noFortificationIdx = -1;
        var kind = reinforcementUnit.initData.Kind;
        for (int idx = spawnPoints.Count, selectIdx = 0; selectIdx < idx; selectIdx++)
        {
            var element = spawnPoints[selectIdx];
            if (element.kind != kind)
            {
                if (noFortificationIdx < 0 && string.IsNullOrEmpty(element.fortification))
                    noFortificationIdx = selectIdx;
            }
            else if (string.IsNullOrEmpty(element.fortification))
            {
                if (kindIdx < 0) kindIdx = selectIdx;
            }
            else
            {
                selectedIndex = selectIdx;
                break;
            }
        }

        if (selectedIndex < 0)
        {
            if (kindIdx >= 0)
                selectedIndex = kindIdx;
            else if (noFortificationIdx >= 0)
                selectedIndex = noFortificationIdx;
            else
                return false;
        }

        var spawnPoint = spawnPoints[selectedIndex];
        reinforcementUnit.AssignSpawnPoint(spawnPoint);

        // The chosen point leaves both the caller's list and the shared deployment list, so no
        // later area or unit can reuse it.
        spawnPoints.RemoveAt(selectedIndex);
        spawnPointsForDeployment.Remove(spawnPoint);
        return true;
    }

    /// <summary>
    /// Clears the result, then adds the deployment points inside the area in their stored order.
    /// </summary>
    private void GetSpawnPointsInArea(Transform point, List<SpawnPoint> result)
    {
        result.Clear();
        for (int idx = spawnPointsForDeployment.Count, pIdx = 0; pIdx < idx; pIdx += 1)
        {
            var spawnPoint = spawnPointsForDeployment[pIdx];
            if (!InArea(point, spawnPoint.position)) continue;
            result.Add(spawnPoint);
        }
    }

    private bool InArea(Transform point, Vector3 position)
    {
        // Converts to the area's local space, which includes its scale.
        var wtl = point.InverseTransformPoint(position);

        var radiusSqr = 0.25f + Mathf.Epsilon;
        // 0.25 is 0.5 squared, so a point counts as inside when its local x and z lie within ±0.5;
        // height is ignored. Example: an area scaled by 20 covers ±10 units around its centre.
        return wtl.x * wtl.x <= radiusSqr && wtl.z * wtl.z <= radiusSqr;
    }

    //==============================================================================
    public void DeployArmy()
    {
        var armySenderPoints = CurrentMission.GetComponentsInChildren<CampaignArmySpawnPoint>();
        if (armySenderPoints.Length <= 0) return;

        // Get from camp
        var armyUnits = new List<UnitModelInitData>();
        for (var idx = playerCorps.Length - 1; idx >= 0; idx -= 1)
        {
            var currentCorps = playerCorps[idx];
            if (currentCorps == null) continue;
            BattleController.instance.CreateCorps(currentCorps, armyUnits);
        }

        // Process units that was recons in corps
        for (var idx = armyUnits.Count - 1; idx >= 0; idx -= 1)
        {
            var data = armyUnits[idx];
            // Scouts and brigades are dropped if a reinforcement already holds them. A division
            // loses those brigades and is rebuilt if more than one is left, becomes its last
            // brigade if one is left, and is removed if none are left.
            if (data is ScoutModelInitData || data is BrigadeModelInitData)
            {
                if (ReinforcementsController.instance.GetContainsUnit(data.id) != null) armyUnits.RemoveAt(idx);
            }
            else if (data is DivisionModelInitData)
            {
                var brigades = ((DivisionModelInitData) data).brigades;
                var someoneRemoved = false;
                for (var k = brigades.Count - 1; k >= 0; k -= 1)
                    if (ReinforcementsController.instance.GetContainsUnit(brigades[k].id) != null)
                    {
                        someoneRemoved = true;
                        brigades.RemoveAt(k);
                    }

                if (someoneRemoved)
                {
                    if (brigades.Count > 1)
                        armyUnits[idx] = new DivisionModelInitData(brigades);
                    else if (brigades.Count == 1)
                        armyUnits[idx] = brigades[0];
                    else
                        armyUnits.RemoveAt(idx);
                }
            }
            else
            {
                // Any other init-data type throws.
                throw new Exception("Unknown unit type " + data.GetType());
            }
        }

        // After sorting, each spawn point takes a run of same-kind units first.
        armyUnits = armyUnits.OrderBy(a => a.kind).ToList(); // sort by unit kind
        float armyUnitsCount = armyUnits.Count;
        var sortedSenderPoints = armySenderPoints.OrderBy(a => a.fireTime);


        var sortedSpawnPoints = new List<SpawnPoint>(30);
        foreach (var sender in sortedSenderPoints)
        {
            var reinforcementUnits = new List<Reinforcement.PrefabUnit>(armyUnits.Count);
            var unitsID = new List<uint>(armyUnits.Count);
            // sender.count is a fraction of the whole army; each unit placed uses up 1/N of it.
            var spawnRemainCount = sender.count;
            var spawnedCount = 0;

            if (sender.useSpamPoints)
                GetSpawnPointsInArea(sender.transform, sortedSpawnPoints);
            else
                sortedSpawnPoints.Clear();
            // Continues while spawned slots have not passed range.x or the fraction is not used
            // up, and always stops at range.y. Example: N = 4, count 0.25, range (2, 8) with
            // one-slot units places 3 units.
            while (armyUnits.Count > 0 && (spawnedCount <= sender.range.x || spawnRemainCount > 0) &&
                   spawnedCount < sender.range.y)
            {
                var unit = armyUnits[0];
                var reinforcementUnit = new Reinforcement.PrefabUnit {initData = unit, enableLimbering = false};
                if (!SelectSpawnPoint(sortedSpawnPoints, reinforcementUnit))
                {
                    unit.position = sender.transform.position;
                    unit.rotation = sender.transform.eulerAngles.y;
                    unitsID.Add(unit.ID);
                }

                reinforcementUnits.Add(reinforcementUnit);
                armyUnits.RemoveAt(0);
                spawnRemainCount -= 1f / armyUnitsCount;
                spawnedCount += unit.SpawnSlotsCount;
            }

            if (reinforcementUnits.Count > 0)
            {
                Reinforcement.Formation leaveFormation =
                    new Reinforcement.Formation
                    {
                        unitsID = unitsID, position = sender.transform.position.ConvertPos(),
                        rotation = sender.transform.rotation.eulerAngles.y
                    };

                Reinforcement.Formation deployFormation;
                if (sender.target != null && !sender.useSpamPoints)
                {
                    deployFormation =
                        new Reinforcement.Formation
                        {
                            unitsID = new List<uint>(), position = sender.target.position.ConvertPos(),
                            rotation = sender.target.eulerAngles.y
                        };
                    for (var idx = reinforcementUnits.Count - 1; idx >= 0; idx -= 1)
                        reinforcementUnits[idx].initData.AddContainsId(deployFormation.unitsID);
                }
                else
                {
                    deployFormation = null;
                }

                var data = new Reinforcement.Data(reinforcementUnits, sender.fireTime, leaveFormation, deployFormation,
                    sender.Message);
                ReinforcementsController.instance.CreateReinforcement(data);
            }
        }

        // Destroys all army spawn points once every one of them has been processed.
        for (var idx = armySenderPoints.Length - 1; idx >= 0; idx -= 1) Destroy(armySenderPoints[idx].gameObject);
    }

    /// <summary>
    /// Destroys all scene-authored spawn sources so only saved units exist. It then recreates unit
    /// models, reinforcements and shutter states, refreshes colliders and applies
    /// BattleController's actions.
    /// </summary>
    private void AddSavedUnits()
    {
        UnitSpawnPoint.DestroySourceGameObjects();
        ReinforcementsController.DestroySourceGameObjects();
        CorpsSpawnArea.DestroySourceGameObjects();
        CampaignArmySpawnPoint.DestroySourceGameObjects();
        ManualSpawnArea.DestroySourceGameObjects();

        var units = RuntimeVars.savedGame.battle.units;
        var sc = units.Count;
        for (var idx = 0; idx < sc; idx += 1)
        {
            var unit = units[idx];
            unit.CreateModel();
        }

        var reinforcementsData = RuntimeVars.savedGame.battle.reinforcementsData;
        sc = reinforcementsData.Length;
        for (var idx = 0; idx < sc; idx += 1)
        {
            var data = reinforcementsData[idx];
            ReinforcementsController.instance.CreateReinforcement(data);
        }

        var shutterUnits = RuntimeVars.savedGame.battle.shutterUnits;
        sc = shutterUnits.Count;
        // Runs after every model has been created, since shutter units are looked up by their
        // saved id.
        for (var idx = 0; idx < sc; idx += 1) Planner.instance.Shutter(UnitManager.instance.GetUnit(shutterUnits[idx]));

        UnitManager.instance.UpdateColliders(true);
        BattleController.instance.Actions.Apply();
    }

    //==============================================================================
    public void ManualUpdate()
    {
        if (isMissionStateDurty)
        {
            isMissionStateDurty = false;
            activeMission.UpdateState();
            if (activeMission.state != MissionDefinition.EState.None) FinishMission();
        }
    }

    //==============================================================================
    public void FinishMission()
    {
        Debug.Log("Mission finished. Result=<color=yellow>" + CurrentMission.state + "</color>");
        GameInputController.instance.AbortCurrentCommand();
        Deactivate();
        BattleLogic.instance.GameSpeed = 0f;
        FrontLinesHolder.instance.Cleanup();
        BattleController.instance.RemoveBattleUnits();
        // Example: with 3 missions and index 2, 2 + 1 >= 3, so the battle ends.
        if (CurrentMission.state == MissionDefinition.EState.Defeat || currentMissionIndex + 1 >= missions.Length)
            BattleLogic.instance.FinishBattle(CalcBattleResult());
        else
        {
            if (CurrentMission.finishDay)
                actions.Clear();
            else
                actions.Add(BattleController.instance.Actions);
            if (string.IsNullOrEmpty(CurrentMission.ContinueMessage))
                StartNextMission();
            else
                BattleUIController.instance.windows.missionFinished.Open(BattleUIController.instance
                    .windowsController);
        }
    }

    /// <summary>
    /// Throws IndexOutOfRangeException while the index is -1 or past the end.
    /// </summary>
    public MissionDefinition CurrentMission => missions[currentMissionIndex];

    public int CurrentMissionIndex => currentMissionIndex;

    /// <summary>
    /// Null while the last mission is current.
    /// </summary>
    public MissionDefinition NextMission => currentMissionIndex + 1 >= missions.Length
        ? null
        : missions[currentMissionIndex + 1];

    /// <summary>
    /// Requests a mission-state check on the next ManualUpdate.
    /// </summary>
    public void MarkMissionStateDurty()
    {
        isMissionStateDurty = true;
    }

    /// <summary>
    /// Can be called more than once; after the first call activeMission is null and nothing more
    /// happens.
    /// </summary>
    public void Deactivate()
    {
        if (activeMission != null)
        {
            activeMission.Deactivate();
            activeMission = null;
        }
    }

    /// <summary>
    /// Deactivates the mission before the GameObject is destroyed.
    /// </summary>
    public void Destroy()
    {
        Deactivate();
        Destroy(gameObject);
    }

    /// <summary>
    /// Needs a valid current mission, because Data reads CurrentMission.GetData.
    /// </summary>
    public Data GetData()
    {
        return new Data(this);
    }
}
