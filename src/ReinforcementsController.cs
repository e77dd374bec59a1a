/*
 * Single registry of active reinforcements. Init creates the static instance, Update forwards each
 * tick to every reinforcement, and reinforcements unregister themselves through
 * RemoveReinforcement when they are done or have nothing to spawn. Updating from the end of the
 * list lets a reinforcement remove itself during its own Update without skipping the ones still to
 * visit. GetData snapshots all of them for saving.
 */
using System.Collections.Generic;
using UnityEngine;
using GOAP;

public class ReinforcementsController
{
    public static ReinforcementsController instance;
    private List<Reinforcement> reinforcements;

    private ReinforcementsController()
    {
        LevelManager.objectsTracker.AddTrackedObject(this);
        reinforcements = new List<Reinforcement>(20);
    }

    public static void Init()
    {
        instance = new ReinforcementsController();
        Debug.Log("ReinforcementsController <color=green> Inited </color>");
    }

    /// <summary>
    /// Clear destroys every reinforcement but keeps the controller usable, while Destroy also nulls
    /// the list and the static instance.
    /// </summary>
    public void Clear()
    {
        for (int i = reinforcements.Count - 1; i >= 0; i--)
        {
            reinforcements[i].Destroy();
        }

        reinforcements.Clear();
    }

    public void Destroy()
    {
        for (int i = reinforcements.Count - 1; i >= 0; i--)
        {
            reinforcements[i].Destroy();
        }

        reinforcements = null;
        instance = null;
    }

    /// <summary>
    /// Destroys the scene objects of every UnitActionMove in the current mission, including their
    /// spawn points, each before its owning action.
    /// </summary>
    public static void DestroySourceGameObjects()
    {
        UnitActionMove[] moveUntonActions = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<UnitActionMove>();

        for (int i = moveUntonActions.Length - 1; i >= 0; i--)
        {
            UnitActionMove moveUntonAction = moveUntonActions[i];
            ReinforcementSpawnPoint[] spawnPoints = moveUntonAction.spawnPoints;
            for (int j = spawnPoints.Length - 1; j >= 0; j--)
            {
                GameObject.Destroy(spawnPoints[j].gameObject);
            }
            GameObject.Destroy(moveUntonAction.gameObject);
        }
    }

    /// <summary>
    /// The immediate Update fires a reinforcement whose time has already passed; Fire may
    /// unregister it at once, so the returned instance can already be gone from the list.
    /// </summary>
    public Reinforcement CreateReinforcement(Reinforcement.Data data)
    {
        Reinforcement reinforcement = new Reinforcement(data);
        reinforcements.Add(reinforcement);
        reinforcement.Update();

        return reinforcement;
    }

    /// <summary>
    /// Destroy runs only when the reinforcement was actually in the list.
    /// </summary>
    public void RemoveReinforcement(Reinforcement reinforcement)
    {
        if (reinforcements.Remove(reinforcement))
            reinforcement.Destroy();
        else
            Debug.LogError("Reinforcement not registered");
    }

    public void Update()
    {
        for (int i = reinforcements.Count - 1; i >= 0; i--)
        {
            reinforcements[i].Update();
        }
    }

    public Reinforcement.Data[] GetData()
    {
        int count = reinforcements.Count;
        Reinforcement.Data[] datas = new Reinforcement.Data[count];
        for (int i = 0; i < count; i++)
        {
            datas[i] = reinforcements[i].GetData();
        }
        return datas;
    }

    /// <summary>
    /// Returns the first match, scanning from the most recently added reinforcement.
    /// </summary>
    public UnitModelInitData GetContainsUnit(uint unitId)
    {
        for (int i = reinforcements.Count - 1; i >= 0; i--)
        {
            UnitModelInitData unit = reinforcements[i].GetContainsUnit(unitId);
            if (unit != null) return unit;
        }

        return null;
    }
}
