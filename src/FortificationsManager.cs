/*
 * Keeps the battle's fortifications and sorts them into those currently in play, those the north
 * side may use and those the south side may use, then drives their HUD, visibility, AI timing,
 * damage and unit assignment each frame. Battle fortifications come from children of BattleLogic
 * and stay for the whole battle; mission fortifications come from the current mission and are
 * swapped out by UpdateList. InitBattleFortifications must run before UpdateList, GetFortification
 * or InitData, because they read battleFortifications. InitData captures the state of every
 * fortification for a save, and InitFortification reads it back by name when a saved battle
 * starts.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FortificationsManager
{
    #region inner classes
    /// <summary>
    /// Save snapshot of every battle and mission fortification. It is built from a live manager or
    /// read from a save stream.
    /// </summary>
    public class InitData
    {
        #region inner classes
        /// <summary>
        /// One fortification's saved state, keyed by its name. Written as a ushort version, the
        /// name, then the data block.
        /// </summary>
        public class FortificationRec
        {
            #region consts
            private const ushort VERSION = (ushort)0;
            #endregion
			
            #region data
            public string name;
            public Fortification.Data data;
            #endregion


            public FortificationRec(Fortification fortification)
            {
                name = fortification.name;

                data = fortification.GetData();
            }

            /// <summary>
            /// Only version 0 can be read; any other value throws Save.NotSupportedVersion before
            /// anything else is read.
            /// </summary>
            public FortificationRec(BinaryReader r)
            {
                ushort v = r.ReadUInt16();
                
                switch (v)
                {
                    case VERSION: LoadCurrent(r); break;
                    default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
                }
            }

            void LoadCurrent(BinaryReader r)
            {
                name = r.ReadString();
                data = new Fortification.Data(r);
            }

            public void Write(BinaryWriter w)
            {
                w.Write(VERSION);

                w.Write(name);
                data.Write(w);
            }
        }
        #endregion

        #region consts
        const ushort VERSION = (ushort)0;
        #endregion

        #region data 
        public List<FortificationRec> fortifications;
        #endregion


        /// <summary>
        /// Battle fortifications are recorded first and mission fortifications after them, and the
        /// capacity is sized for both lists.
        /// </summary>
        public InitData(FortificationsManager manager)
        {
            int count = manager.battleFortifications.Length;
            
            fortifications = new List<FortificationRec>(count + manager.missionFortifications.Count);

            for (int i = 0; i < count; i++)
                fortifications.Add(new FortificationRec(manager.battleFortifications[i]));

            count = manager.missionFortifications.Count;
            
            for (int i = 0; i < count; i++)
                fortifications.Add(new FortificationRec(manager.missionFortifications[i]));
        }

        public InitData(BinaryReader r)
        {
            ushort v = r.ReadUInt16();
            
            switch (v)
            {
                case VERSION: LoadCurrent(r); break;
                default: throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
            }
        }

        /// <summary>
        /// Searches from the end, so if a battle and a mission fortification share a name, the
        /// later mission record wins. For example, with records [A(battle), A(mission)], asking for
        /// "A" returns the mission record. Returns null when nothing matches.
        /// </summary>
        public FortificationRec GetDataForFortification(string fName)
        {
            for (int i = fortifications.Count - 1; i >= 0; --i)
            {
                if (fortifications[i].name == fName)
                    return fortifications[i];
            }

            return null;
        }

        /// <summary>
        /// Reads an int count followed by that many records, matching the layout that Write
        /// produces.
        /// </summary>
        void LoadCurrent(BinaryReader r)
        {
            int n = r.ReadInt32();

            fortifications = new List<FortificationRec>(n);

            for (int i = 0; i < n; ++i)
                fortifications.Add(new FortificationRec(r));
        }

        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);

            int n = fortifications.Count;

            w.Write(n);

            for (int i = 0; i < n; ++i)
                fortifications[i].Write(w);
        }
    }
    #endregion

    #region data
    /// <summary>
    /// Filled by InitBattleFortifications and kept for the manager's lifetime; it is read in
    /// reverse order in several places.
    /// </summary>
    Fortification[] battleFortifications;

    public static FortificationsManager instance;

    /// <summary>
    /// Fortifications owned by the current mission, replaced on each UpdateList call.
    /// </summary>
    List<Fortification> missionFortifications = new List<Fortification>();
	/// <summary>
	/// Fortifications currently in play. Only these get HUD, visibility, AI and damage updates.
	/// </summary>
	List<Fortification> activeFortifications = new List<Fortification>();
    /// <summary>
    /// Candidates offered to north-side units by FindPlaceholder; these are filled by UpdateList.
    /// </summary>
    List<Fortification> northFortifications = new List<Fortification>();
	List<Fortification> southFortifications = new List<Fortification>();
    #endregion


    /// <summary>
    /// Private, so Init is the only way to create the manager. The new object registers with the
    /// level's object tracker.
    /// </summary>
    FortificationsManager()
    {
        LevelManager.objectsTracker.AddTrackedObject(this);
    }

    public static void Init()
    {
        instance = new FortificationsManager();
    }

	/// <summary>
	/// Kills every fortification but leaves all the lists untouched.
	/// </summary>
	public void KillAll()
	{
		for (int i = missionFortifications.Count - 1; i >= 0; --i)
			missionFortifications[i].Kill();

		for (int i = battleFortifications.Length - 1; i >= 0; --i)
            battleFortifications[i].Kill();
    }

	
    /// <summary>
    /// Destroys every fortification, drops every list and clears the static instance, so the
    /// manager cannot be used after this.
    /// </summary>
    public void Destroy()
    {
		for (int i = missionFortifications.Count - 1; i >= 0; --i)
			missionFortifications[i].Destroy();

		for (int i = battleFortifications.Length - 1; i >= 0; --i)
            battleFortifications[i].Destroy();

		activeFortifications = null;

        southFortifications = null;
		northFortifications = null;

		missionFortifications = null;
		battleFortifications = null;

        Debug.Log(GetType() + " <color=magenta> is Destroyed </color>");

        instance = null;
    }

	public void InitBattleFortifications()
    {
        battleFortifications = BattleLogic.instance.GetComponentsInChildren<Fortification>();

		for(int i = 0; i < battleFortifications.Length; ++i)
			InitFortification(battleFortifications[i]);
    }

    /// <summary>
    /// In saved-battle mode the saved record whose name matches is used; a fortification without a
    /// record, and every fortification in other modes, starts from fresh data.
    /// </summary>
    void InitFortification(Fortification f)
    {
        Fortification.Data data;

        if (RuntimeVars.startMode == EStartMode.SavedBattle)
        {
            InitData.FortificationRec r = RuntimeVars.savedGame.battle.fortificationsManagerData.GetDataForFortification(f.name);

            if (r == null)
                data = new Fortification.Data(f);
            else
                data = r.data;
        }
        else
            data = new Fortification.Data(f);

        f.Init(data);
    }

    /// <summary>
    /// The HUD is shown only when exactly one unit is selected and the UI is not in deployment
    /// mode. Even then it appears only on fortifications the player can see that have no assigned
    /// unit and that support the selected unit. In every other case all HUDs are hidden.
    /// </summary>
    public void UpdateSelection(List<GOAP.UnitModel> models)
    {
        if (models.Count == 1 && MonoBehaviourSingleton<BattleUIController>.instance.pages.general.Mode != UI.Battle.General.RootController.EMode.Deployment)
        {
			for(int i = activeFortifications.Count - 1; i >= 0; --i)
			{
				Fortification f = activeFortifications[i];
				if(f.visibleToPlayer)
					f.ShowHUD = f.assignedUnit == null && f.IsSupported(models[0]);
			}
        }
        else
        {
			for(int i = activeFortifications.Count - 1; i >= 0; --i)
				activeFortifications[i].ShowHUD = false;
        }
    }

    public void UpdateVisibility(bool[] playerLosTable, bool[] aiLosTable)
    {
        int count = activeFortifications.Count;
        // Maps the player and AI line-of-sight tables onto north and south according to the side
        // the player plays.
        bool[] northLosTable = RuntimeVars.playerSide == ESide.North ? playerLosTable : aiLosTable;
        bool[] southLosTable = RuntimeVars.playerSide == ESide.South ? playerLosTable : aiLosTable;
        bool visibilityChanged = false;

        // |= is used so that every fortification is updated even after one of them has reported a
        // change.
        for (int i = 0; i < count; ++i)
            visibilityChanged |= activeFortifications[i].UpdateVisibility(northLosTable, southLosTable);

        // The selection is refreshed only when some fortification's visibility changed, because
        // the HUD rules depend on visibility.
        if (visibilityChanged)
            UpdateSelection(MonoBehaviourSingleton<GameInputController>.instance.selectedUnits);
    }

	public bool IsFortificationValid(Fortification fortification)
    {
		for(int i = 0; i < activeFortifications.Count; ++i)
		{
			if(fortification == activeFortifications[i])
				return true;
		}

		return false;
    }

	/// <summary>
	/// For each active fortification, an AI-controlled unit is pulled off when the fortification
	/// has no AI settings, when mission time lies outside [startTime, endTime], or when the unit is
	/// no longer valid. An assigned unit is sent idle, and a target unit has its Fortification
	/// reference cleared.
	/// </summary>
	public void Update()
	{
		float missionRuntime = BattleLogic.instance.missionManager.TimeSinceMissionStart;

		for(int i = activeFortifications.Count - 1; i >= 0; --i)
		{
			Fortification f = activeFortifications[i];

			f.UpdateHighlights();

			if(f.assignedUnit != null && f.assignedUnit.IsUnderAIControl)
			{
				if(activeFortifications[i].currentAISettings == null || activeFortifications[i].currentAISettings.startTime > missionRuntime || activeFortifications[i].currentAISettings.endTime < missionRuntime || !f.assignedUnit.IsValid)
					f.assignedUnit.Idle();
			}

			if(f.targetUnit != null && f.targetUnit.IsUnderAIControl)
			{
				if(activeFortifications[i].currentAISettings == null || activeFortifications[i].currentAISettings.startTime > missionRuntime || activeFortifications[i].currentAISettings.endTime < missionRuntime || !f.targetUnit.IsValid)
					f.targetUnit.Fortification = null;
			}
		}
	}

    /// <summary>
    /// Loops backwards so that RemoveAt(i) does not skip the next entry. A fortification whose
    /// damage step reports a change and whose Hp has reached zero or below loses its unit, is
    /// killed, and is removed from the active list and both side lists.
    /// </summary>
    public void ApplyDamage()
    {
		for(int i = activeFortifications.Count - 1; i >= 0; --i)
		{
			Fortification f = activeFortifications[i];

			if(!f.ApplyDamage())
				continue;

			if(f.Hp <= 0.0f)
			{
				Debug.Log("Fortification <color=yellow>" + f.name + "</color> is destroyed");

				if(f.assignedUnit != null)
					f.assignedUnit.Fortification = null;

				f.Kill();
				activeFortifications.RemoveAt(i);
                southFortifications.Remove(f);
                northFortifications.Remove(f);
			}
		}
    }

	/// <summary>
	/// Picks, from the fortifications of the unit's side, the free one with the highest
	/// priorityToChoose. It must admit the unit's side, have AI settings and no assigned or target
	/// unit, have a priority above goalPriority, be within its time window, support the unit, lie
	/// within priorityRadius and sit on an unlocked spot. Since maxPriority starts at 0,
	/// priorityToChoose must be above 0. On a tie the earlier entry stays chosen.
	/// </summary>
	public Fortification FindPlaceholder(GOAP.UnitModel unit, float goalPriority)
    {
		float missionRuntime = BattleLogic.instance.missionManager.TimeSinceMissionStart;
        int placeholderIndex = -1;
        float maxPriority = 0f;
        List<Fortification> lines = unit.side == ESide.South ? southFortifications : northFortifications;

        for (int i = 0; i < lines.Count; ++i)
		{
			Fortification fortification = lines[i];

            if (fortification.allowedSide != ESide.Neutral && !ESideUtil.Contains(fortification.allowedSide, unit.Side))
                continue;

            if (fortification.currentAISettings == null)
                continue;
			
			if(fortification.targetUnit != null || fortification.assignedUnit != null)
				continue;

            if (fortification.currentAISettings.priority <= goalPriority)
                continue;

			if(fortification.currentAISettings.startTime > missionRuntime || fortification.currentAISettings.endTime < missionRuntime)
				continue;

            if (!fortification.IsSupported(unit))
                continue;

			if(fortification.currentAISettings.priorityToChoose > maxPriority)
			{
				Vector3 pos = fortification.Center;
				Vector2 diff = pos.ConvertPos() - unit.PositionV2;
				// Squared radius, compared against the squared distance. For example, a radius of
				// 2000 gives 4,000,000, so a unit 1500 away (2,250,000) qualifies.
				float r = fortification.currentAISettings.priorityRadius * lines[i].currentAISettings.priorityRadius;

				if(diff.sqrMagnitude < r && !MonoBehaviourSingleton<GOAP.UnitManager>.instance.IsLocationLockedForUnit(unit, pos))
				{
					float blackListUntilTime;
					// The blacklist is keyed by the fortification's index in the side list. An
					// entry blocks that index until RuntimeVars.time passes the stored time.
					if(!unit.fortificationBlackList.TryGetValue(i, out blackListUntilTime) || blackListUntilTime < RuntimeVars.time)
					{
						maxPriority = fortification.currentAISettings.priorityToChoose;
						placeholderIndex = i;
					}
				}
			}
        }

        if (placeholderIndex >= 0)
        {
            // If the unit's own initial position is locked, the unit is detached, that index is
            // blacklisted for 20 seconds and no fortification is returned.
            if (MonoBehaviourSingleton<GOAP.UnitManager>.instance.IsLocationLockedForUnit(unit, unit.initialPos))
            {
                unit.Fortification = null;
                unit.fortificationBlackList[placeholderIndex] = RuntimeVars.time + 20.0f;
                return null;
            }

            return lines[placeholderIndex];
        }

        return null;
    }

    /// <summary>
    /// Battle fortifications are searched before mission ones, so a battle fortification wins on a
    /// shared name.
    /// </summary>
    public Fortification GetFortification(string strID)
    {
        for (int i = battleFortifications.Length - 1; i >= 0; --i)
        {
            Fortification f = battleFortifications[i];
            if (f.name == strID)
                return f;
        }

        for (int i = missionFortifications.Count - 1; i >= 0; --i)
        {
            Fortification f = missionFortifications[i];
            if (f.name == strID)
                return f;
        }

        return null;
    }

    public bool IsActive(Fortification f)
    {
        return activeFortifications.Contains(f);
    }

    /// <summary>
    /// Units are detached and each mission fortification is removed from the active list before it
    /// is destroyed, so no list keeps a destroyed object.
    /// </summary>
    void RemoveMissonFortifications()
    {
        for (int i = missionFortifications.Count - 1; i >= 0; --i)
        {
            Fortification f = missionFortifications[i];

            if (f.assignedUnit != null)
                f.assignedUnit.Fortification = null;

            activeFortifications.Remove(f);
            f.Destroy();
        }

        missionFortifications.Clear();
    }
	
	/// <summary>
	/// Each mission fortification is initialised, which loads its saved data when there is any, and
	/// then joins the active list.
	/// </summary>
	void AddMissionFortifications()
	{
		BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<Fortification>(missionFortifications);

		for(int i = missionFortifications.Count - 1; i >= 0; --i)
		{
			Fortification f = missionFortifications[i];
			InitFortification(f);
			activeFortifications.Add(f);
		}
	}

    /// <summary>
    /// Rebuilds every list for a new mission. Battle fortifications stay active only while they are
    /// inside the game field with Hp above zero; the rest get their HUD hidden. Fortifications
    /// listed in aiFortifications go to the side opposite the player, and fortifications visible to
    /// the player go to the player's side without duplicates, so one fortification can be in both
    /// side lists. Last, units are detached from fortifications that were active before and are not
    /// active now.
    /// </summary>
    public void UpdateList(List<MissionDefinition.AIFortifications> aiFortifications)
    {
		RemoveMissonFortifications();

		// The snapshot is taken after the mission fortifications are removed, so only battle
		// fortifications that drop out are handled by the final loop.
		Fortification[] oldFortifications = activeFortifications.ToArray();

		activeFortifications.Clear();

        southFortifications.Clear();
        northFortifications.Clear();
		
		for(int i = battleFortifications.Length - 1; i >= 0; --i)
		{
			Fortification f = battleFortifications[i];
			if(TerrainController.instance.InGameFieldBounds(f.transform.position) && f.Hp > 0.0f)
			{
				activeFortifications.Add(f);
			}
			else
			{
				f.ShowHUD = false;
			}
		}

		AddMissionFortifications();

		for(int i = activeFortifications.Count - 1; i >= 0; --i)
		{
			Fortification f = activeFortifications[i];
			for(int j = 0; j < aiFortifications.Count; ++j)
			{
				MissionDefinition.AIFortifications data = aiFortifications[j];
	            if (data.fortification == f)
	            {
					if (RuntimeVars.playerSide == ESide.North)
						southFortifications.Add(f);
					else
						northFortifications.Add(f);
	                break;
	            }
			}

			if(f.visibleToPlayer)
			{
				if(RuntimeVars.playerSide == ESide.South)
				{
					if(!southFortifications.Contains(f))
						southFortifications.Add(f);
				}
				else
				{
					if(!northFortifications.Contains(f))
						northFortifications.Add(f);
				}
			}
		}

		for(int i = oldFortifications.Length - 1; i >= 0; --i)
		{
			Fortification f = oldFortifications[i];
			if(!activeFortifications.Contains(f) && f.assignedUnit != null)
				f.assignedUnit.Fortification = null;
		}
    }

    public InitData GetInitData()
    {
        return new InitData(this);
    }
}
