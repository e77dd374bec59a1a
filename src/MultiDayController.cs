/*
 * Carries battle state across days through a single static instance created by Init. The
 * controller keeps a Data holding battle units, mission manager data and objective point data.
 * GetUnit and GetContainsUnit search it from the newest unit back and, on a miss, clone the
 * player's brigade with that id into a new stored unit. Data can be captured from the running
 * battle, copied, or written to and read from a binary stream with a version tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;

public class MultiDayController
{
    public static MultiDayController instance;
    public Data data;

    MultiDayController(Data data)
    {
        // Builds its own Data through the copy constructor, so the controller's unit list is
        // separate from the caller's.
        this.data = new Data(data);
    }
    public static void Init(Data data)
    {
        instance = new MultiDayController(data);
        Debug.Log("MultiDayController <color=green>Inited</color>");
    }
    public void Destroy()
    {
        // Clears the static field whichever instance it is called on.
        instance = null;
    }
    public BattleUnit GetUnit(uint id)
    {
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            BattleUnit unit = data.units[i];            
            if (unit.initData.id == id)
                return unit;
        }
        // No stored unit matched: build one from a clone of the player's brigade and store it so
        // the next lookup finds it; returns null if the player has no such brigade.
        BrigadeModelInitData init = PlayerController.instance.GetBrigade(id);
        if (init != null)
        {
            BattleUnit unit = new BattleUnit(init.CloneBrigade());
            data.units.Add(unit);
            return unit;
        }
        return null;
    }
    public void AddUnit(BattleUnit unit)
    {
        data.units.Add(unit);
    }
    public BattleUnit GetContainsUnit(uint id)
    {
        for (int i=data.units.Count - 1; i >= 0; i--)
        {
            BattleUnit unit = data.units[i];
            // Matches a unit whose init data contains the id, not only one whose own id equals it.
            if (unit.initData.Contains(id))
                return unit;
        }
        BrigadeModelInitData init = PlayerController.instance.GetBrigade(id);
        if (init != null)
        {
            BattleUnit unit = new BattleUnit(init.CloneBrigade());
            data.units.Add(unit);
            return unit;
        }
        return null;
    }
    public Data GetData()
    {
        // Returns a copy so callers cannot alter the stored list.
        return new Data(data);
    }

    public class Data
    {
        const ushort VERSION = 2;
        public List<BattleUnit> units;
        public MissionManager.Data missionManagerData;
        public MapPoint.Manager<MapPoint.ObjectivesManager, MapPoint.ObjectivePoint, MapPoint.ObjectiveData>.InitData objectivePointsManagerData;

        public Data()
        {
            // Captures the live battle from BattleController, BattleLogic and the objectives
            // manager, so those instances must exist; each gathered unit is closed out with
            // FinishDayActions first.
            units = BattleController.instance.GetGatherBrigades();
            for (int i = units.Count - 1; i >= 0; i--)
                units[i].initData.FinishDayActions();
            missionManagerData = BattleLogic.instance.missionManager.GetData();
            objectivePointsManagerData = MapPoint.ObjectivesManager.instance.GetInitData();
        }
        public Data(Data cloneObject)
        {
            int count = cloneObject.units.Count;
            units = new List<BattleUnit>(count);
            for (int i = 0; i < count; i++)
            {
                units.Add(new BattleUnit(cloneObject.units[i]));
            }
            missionManagerData = new MissionManager.Data(cloneObject.missionManagerData);
            objectivePointsManagerData = new MapPoint.Manager<MapPoint.ObjectivesManager, MapPoint.ObjectivePoint, MapPoint.ObjectiveData>.InitData(cloneObject.objectivePointsManagerData);
        }
        public Data(BinaryReader r)
        {
            ushort v = r.ReadUInt16();
            // Only the current version can be read; any other tag, including an older one, throws.
            switch (v)
            {
                case VERSION:
                    LoadCurrent(r);
                    return;
                default:
                    throw new System.Exception("Not supported save version " + v);
            }
        }
        void LoadCurrent(BinaryReader r)
        {
            int count = r.ReadInt32();
            units = new List<BattleUnit>(count);
            for (int i = 0; i < count; i++)
            {
                units.Add(new BattleUnit(r));
            }
            missionManagerData = new MissionManager.Data(r);
            objectivePointsManagerData = new MapPoint.Manager<MapPoint.ObjectivesManager, MapPoint.ObjectivePoint, MapPoint.ObjectiveData>.InitData(r);
        }
        public void Write(BinaryWriter w)
        {
            // Write order must match LoadCurrent: version, unit count, units, mission data,
            // objective data.
            w.Write(VERSION);
            int count = units.Count;
            w.Write(count);
            for (int i = 0; i < count; i++)
                units[i].Write(w);
            missionManagerData.Write(w);
            objectivePointsManagerData.Write(w);
        }
    }
}
