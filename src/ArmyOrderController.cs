/*
 * Keeps, behind one static instance, a list of corps for each side, and answers lookups of corps,
 * divisions and units by side and id. It also adds, removes and clears corps between campaign and
 * battle phases. All state lives in a nested Data object holding one SideData per side, indexed by
 * the integer value of ESide. Init stores a copy of the Data it is given and GetData returns a
 * copy, but GetSideCorps returns the live lists. Data and SideData each save a ushort version, an
 * Int32 count and then their children, and on reading they throw for any version other than their
 * own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Runtime.CompilerServices;

public class ArmyOrderController
{
    /// <summary>
    /// Set by the first Init and cleared by Destroy; every instance method is reached through it,
    /// so Init must run first.
    /// </summary>
    public static ArmyOrderController instance = null;
    /// <summary>
    /// Replaced as a whole on reload, so a list obtained from GetSideCorps before a reload belongs
    /// to the discarded Data.
    /// </summary>
    private Data data = null; //DIRECT using not allowed

    /// <summary>
    /// Synchronized accessors lock the instance while subscribing; within this class only AddCorps
    /// raises the event, and GetCorpsOrCreate adds corps without raising it.
    /// </summary>
    public event Action<CorpsController> OnCorpsAdded { [MethodImpl(MethodImplOptions.Synchronized)] add { onCorpsAdded += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onCorpsAdded -= value; } }
    public event Action<CorpsController> OnCorpsRemoved { [MethodImpl(MethodImplOptions.Synchronized)] add { onCorpsRemoved += value; } [MethodImpl(MethodImplOptions.Synchronized)] remove { onCorpsRemoved -= value; } }
    private Action<CorpsController> onCorpsAdded; private Action<CorpsController> onCorpsRemoved;


    /// <summary>
    /// Copies the argument so later edits by the caller do not reach the stored data.
    /// </summary>
    public ArmyOrderController(Data data)
    {
        this.data = new Data(data);
    }

    /// <summary>
    /// The first call creates the instance; later calls keep the same instance and its event
    /// subscribers and only swap in a copy of the new data.
    /// </summary>
    public static void Init(Data data)
    {
        if (instance == null)
        {
            instance = new ArmyOrderController(data);
            Debug.Log("ArmyOrderController <color=green> Inited </color>");
            return;
        }

        //reload
        instance.data = new Data(data);
    }

    /// <summary>
    /// Returns a copy, so the caller can change it without affecting the controller.
    /// </summary>
    public Data GetData()
    {
        return new Data(data);
    }

    /// <summary>
    /// Only clears the static reference; this object stays usable through any reference still held.
    /// </summary>
    public void Destroy()
    {
        instance = null;
    }

    /// <summary>
    /// Asks each corps of the side, from the last to the first, to resolve the brigade; the first
    /// corps that returns true has filled both refs. If no corps matches, both refs are set to
    /// null. With corps [A, B], B is asked before A.
    /// </summary>
    public void AssignOrder(ESide side, uint brigadeID, ref CorpsController corpsCtrl, ref DivisionController divisionCtrl)
    {
        SideData s = data.sideCorps[(int)side];
        for (int i = s.corps.Count - 1; i >= 0; --i)
        {
            if (s.corps[i].AssignOrder(brigadeID, ref corpsCtrl, ref divisionCtrl))
                return;
        }
        corpsCtrl = null;
        divisionCtrl = null;
    }

    public List<CorpsController> GetSideCorps(ESide side)
    {
        return GetSideCorps((int)side);
    }

    /// <summary>
    /// Returns the live list, so adding or removing through it changes the registry and skips
    /// OnCorpsAdded.
    /// </summary>
    public List<CorpsController> GetSideCorps(int side)
    {
        return data.sideCorps[side].corps;
    }

    public List<CorpsController> PlayerCorps
    {
        get
        {
            // Reads RuntimeVars.playerSide at each access, so it follows changes of the player
            // side.
            return GetSideCorps(RuntimeVars.playerSide);
        }
    }

    public void AddCorps(CorpsController corps, ESide side)
    {
        data.sideCorps[(int)side].corps.Add(corps);
        if (onCorpsAdded != null)
            onCorpsAdded(corps);
    }

    /// <summary>
    /// Searches from the end, so if two corps share an id, the one later in the list is returned;
    /// null when there is no match.
    /// </summary>
    public CorpsController GetCorps(ESide side, uint corpsId)
    {
        List<CorpsController> list = data.sideCorps[(int)side].corps;
        for (int i = list.Count - 1; i >= 0; --i)
            if (list[i].id == corpsId)
                return list[i];

        return null;
    }


    /// <summary>
    /// Returns the last corps whose Contains reports the unit, whether the unit is held directly or
    /// in a division.
    /// </summary>
    public CorpsController GetUnitCorps(ESide side, uint unitId)
    {
        List<CorpsController> list = data.sideCorps[(int)side].corps;
        for (int i = list.Count - 1; i >= 0; --i)
            if (list[i].Contains(unitId))
                return list[i];

        return null;
    }



    public CorpsController GetCorps(ESide side, string strID)
    {
        List<CorpsController> list = data.sideCorps[(int)side].corps;
        for (int i = list.Count - 1; i >= 0; --i)
            if (list[i].strID == strID)
                return list[i];

        return null;
    }

    /// <summary>
    /// When no corps has this strID, a new one is appended to the side's list without raising
    /// OnCorpsAdded.
    /// </summary>
    public CorpsController GetCorpsOrCreate(ESide side, string strID)
    {
        CorpsController c = GetCorps(side, strID);
        if (c != null)
            return c;

        c = new CorpsController(strID);
        data.sideCorps[(int)side].corps.Add(c);
        return c;
    }

    /// <summary>
    /// Scans sides from Neutral down to 0; if the division appears under more than one side, the
    /// first side in that order wins.
    /// </summary>
    public CorpsController GetDivisionCorps(uint divisionID)
    {
        for (int s = (int)ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = data.sideCorps[s].corps;
            for (int i = corps.Count - 1; i >= 0; --i)
                if (corps[i].GetDivision(divisionID) != null)
                    return corps[i];
        }
        return null;
    }

    public DivisionController GetDivision(ESide side, uint divisionID)
    {
        List<CorpsController> list = data.sideCorps[(int)side].corps;
        for (int i = list.Count - 1; i >= 0; --i)
        {
            DivisionController d = list[i].GetDivision(divisionID);
            if (d != null)
                return d;
        }
        return null;
    }



    public DivisionController GetDivision(uint divisionID)
    {
        for (int s = (int)ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = data.sideCorps[s].corps;
            for (int i = corps.Count - 1; i >= 0; --i)
            {
                DivisionController d = corps[i].GetDivision(divisionID);
                if (d != null)
                    return d;
            }
        }
        return null;
    }

    /// <summary>
    /// Stops at the last corps that contains the unit and returns that corps' answer, even null,
    /// without trying the other corps.
    /// </summary>
    public DivisionController GetUnitDivision(ESide side, uint unitID)
    {
        List<CorpsController> list = data.sideCorps[(int)side].corps;
        for (int i = list.Count - 1; i >= 0; --i)
            if (list[i].Contains(unitID))
                return list[i].GetUnitDivision(unitID);
        return null;
    }

    /// <summary>
    /// A brigade sits either in the corps' own units or in one of its divisions; the corps level is
    /// checked first. An id found in no corps of the side returns without change.
    /// </summary>
    public void RemoveBrigade(ESide side, uint brigadeId)
    {
        CorpsController c = GetUnitCorps(side, brigadeId);
        if (c == null)
            return;

        if (c.units.Contains(brigadeId))
            c.units.Remove(brigadeId);
        else
            c.GetUnitDivision(brigadeId).units.Remove(brigadeId);
    }



    /// <summary>
    /// On the player side, or on every side while a MultiDayController exists, each corps decides
    /// through ClearCampaign whether it is removed (true removes it). Any other side loses all its
    /// corps. Walking backwards keeps RemoveAt from skipping entries. With side 0 as player and no
    /// multi-day controller, side 0 is filtered and side 1 is emptied.
    /// </summary>
    public void ClearCampaign()
    {
        bool isMultiDay = MultiDayController.instance != null;
        for (int s = (int)ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = GetSideCorps(s);
            if (s == (int)RuntimeVars.playerSide || isMultiDay)
            {
                for (int i = corps.Count - 1; i >= 0; --i)
                {
                    if (corps[i].ClearCampaign())
                        corps.RemoveAt(i);
                }
            }
            else
                corps.Clear();
        }
    }

    //Create commanders for corps
    public void CreateCommanders()
    {
        // The commander is registered under the corps id. The battle controller takes precedence,
        // then the multi-day controller, then the player roster. The last branch needs
        // PlayerController.instance to be set.
        for (int s = (int)ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = data.sideCorps[s].corps;
            for (int i = corps.Count - 1; i >= 0; --i)
            {
                CorpsController corp = corps[i];
                uint id = corp.id;
                if (BattleController.instance != null)
                {
                    // A unit already present under the corps id counts as an existing commander,
                    // so repeated calls add no duplicates.
                    if (BattleController.instance.GetUnit(id) == null)
                    {
                        //Create general for corps
                        GeneralModelInitData commander = CreateCorpsGeneral(corp);

                        BattleController.instance.AddUnit(new BattleUnit(commander));
                    }
                }
                else if (MultiDayController.instance != null)
                {
                    if (MultiDayController.instance.GetUnit(id) == null)
                    {
                        //Create general for corps
                        GeneralModelInitData commander = CreateCorpsGeneral(corp);

                        MultiDayController.instance.AddUnit(new BattleUnit(commander));
                    }
                }
                else
                {
                    if (PlayerController.instance.GetBrigade<GeneralModelInitData>(id) == null)
                    {
                        //Create general for corps
                        GeneralModelInitData commander = CreateCorpsGeneral(corp);

                        PlayerController.instance.AddBrigade(commander);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets officerDamage on every division of every side, then marks only the player's divisions
    /// as static.
    /// </summary>
    public void ResetBattleData()
    {
        for (int s = (int)ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = data.sideCorps[s].corps;
            for (int i = corps.Count - 1; i >= 0; --i)
            {
                var divisions = corps[i].divisions;
                for (int j = divisions.Count - 1; j >= 0; --j)
                    divisions[j].officerDamage = 0;
            }
        }

        var d = PlayerCorps;
        for (int i = d.Count - 1; i >= 0; --i)
        {
            var divisions = d[i].divisions;
            for (int j = divisions.Count - 1; j >= 0; --j)
                divisions[j].isStatic = true;
        }
    }

    private GeneralModelInitData CreateCorpsGeneral(CorpsController corps)
    {
        // Requires GetHistoricalCorps to return an entry for this strID, since its general is read
        // directly.
        PredefinedCorps corpsData = Config.gameSettings.GetHistoricalCorps(corps.strID);
        GeneralModelInitData commander = new GeneralModelInitData(corpsData.general);
        Debug.Log("Auto create historical general <color=yellow>" + commander.StrId + "</color>");
        return commander;
    }


    /// <summary>
    /// Steps down through ESide values by enum comparison. On a miss it logs an error and returns
    /// Neutral, so a Neutral result alone does not show the corps was found.
    /// </summary>
    public ESide GetCorpsSide(uint corpsId)
    {
        for (ESide s = ESide.Neutral; s >= 0; --s)
        {
            List<CorpsController> corps = data.sideCorps[(int)s].corps;
            for (int i = corps.Count - 1; i >= 0; --i)
                if (corps[i].id == corpsId)
                    return s;
        }
        Debug.LogError("Corps id=" + corpsId + " not found");
        return ESide.Neutral;
    }








    public class SideData
    {
        /// <summary>
        /// Written first by Write; when reading, any other value makes the constructor throw.
        /// </summary>
        private const ushort VERSION = 0;

        public List<CorpsController> corps;

        public SideData()
        {
            corps = new List<CorpsController>();
        }

        /// <summary>
        /// Builds a new list of the same length, copying each corps through the CorpsController
        /// copy constructor.
        /// </summary>
        public SideData(SideData cloneObject)
        {
            int count = cloneObject.corps.Count;
            corps = new List<CorpsController>(count);
            for (int i = 0; i < count; ++i)
                corps.Add(new CorpsController(cloneObject.corps[i]));
        }

        /// <summary>
        /// Reads the ushort version first, then the body; an unknown version throws
        /// Save.NotSupportedVersion.
        /// </summary>
        public SideData(BinaryReader r)
        {
            var currentVersion = r.ReadUInt16();
            switch (currentVersion)
            {
                case VERSION:
                    LoadCurrent(r); break;
                default: throw new Save.NotSupportedVersion("Not supported " + this.GetType() + " version " + currentVersion);
            }
        }

        private void LoadCurrent(BinaryReader r)
        {
            // An Int32 count comes before the corps records, matching Write.
            int cnt = r.ReadInt32();
            corps = new List<CorpsController>(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                corps.Add(new CorpsController(r));
            }
        }

        /// <summary>
        /// Layout is ushort VERSION, Int32 count, then each corps record in list order; it must
        /// stay in step with LoadCurrent.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);
            int cnt = corps.Count;
            w.Write(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                corps[i].Write(w);
            }
        }
    }

    public class Data
    {
        private const ushort VERSION = 0;

        public SideData[] sideCorps;


        /// <summary>
        /// Sizes the array to Neutral + 1 to match the loops that count down from Neutral to 0; if
        /// Neutral were 2, the slots would be 0, 1 and 2.
        /// </summary>
        public Data()
        {
            const int count = (int)(ESide.Neutral) + 1;
            sideCorps = new SideData[count];
            for (int i = 0; i < count; ++i)
                sideCorps[i] = new SideData();
        }


        /// <summary>
        /// Takes its length from the source, so a Data loaded with another side count keeps that
        /// count.
        /// </summary>
        public Data(Data cloneObject)
        {
            int sc = cloneObject.sideCorps.Length;
            sideCorps = new SideData[sc];
            for (int i = 0; i < sc; ++i)
                sideCorps[i] = new SideData(cloneObject.sideCorps[i]);
        }

        public Data(BinaryReader r)
        {
            var currentVersion = r.ReadUInt16();
            switch (currentVersion)
            {
                case VERSION:
                    LoadCurrent(r); break;
                default: throw new Save.NotSupportedVersion("Not supported " + this.GetType() + " version " + currentVersion);
            }
        }

        private void LoadCurrent(BinaryReader r)
        {
            // The side count comes from the stream, not from ESide, so a save written with a
            // different number of sides loads with that many slots.
            int cnt = r.ReadInt32();
            sideCorps = new SideData[cnt];
            for (int i = 0; i < cnt; ++i)
                sideCorps[i] = new SideData(r);
        }

        /// <summary>
        /// Layout is ushort VERSION, Int32 side count, then each SideData in index order.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);
            int cnt = sideCorps.Length;
            w.Write(cnt);
            for (int i = 0; i < cnt; ++i)
                sideCorps[i].Write(w);
        }
    }
}
