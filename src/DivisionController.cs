/*
 * Holds one division: identity, display naming, an optional officer with its damage value, and the
 * ids of its brigades. Saves and loads a versioned binary layout, reading the current version 5
 * and the older version 4. Provides the per-division counts that CorpsController adds into its
 * totals, pruning of vanished brigades for campaign cleanup, and skill updates in camp and in
 * battle. Officer kill and wound events mark the officer, recompute skills for the division's
 * battle units and notify the player when the responsible unit is on the player's side.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UI;
using GOAP;

public class DivisionController
{
    #region Saving
    /// <summary>
    /// The reader also accepts 4 through LoadV4; bump this and add a loader case whenever Write
    /// changes.
    /// </summary>
    private const ushort VERSION = 5;

    public string strID;
    public uint id;

    /// <summary>
    /// May be empty, in which case DivisionName shows the ordinal from NumberText.
    /// </summary>
    private string divisionName;
    public string divisionUnitName;
    public bool isNameAutomatic;
    /// <summary>
    /// Keeps an emptied division from being removed by ClearCampaign.
    /// </summary>
    public bool isStatic;

    public UnitOfficer officer;
    public float officerDamage;

    /// <summary>
    /// List of units in this division.
    /// </summary>
    public List<uint> units;

    /// <summary>
    /// The units list is only sized to the template's brigade count and left empty for
    /// CorpsController to fill. The name is empty when no localized entry exists for the template
    /// name plus "_Division".
    /// </summary>
    public DivisionController(DivisionTemplate predefinedData)
    {
        this.strID = predefinedData.StrId;
        this.id = IDManager.instance.ReserveID(strID);

        var divisionStrID = predefinedData.name + "_Division";
        this.divisionName = Languages.HasValue(ELangFile.unitNames, divisionStrID)
            ? Languages.GetValue(ELangFile.unitNames, divisionStrID)
            : string.Empty;
        this.divisionUnitName = predefinedData.UnitName;
        this.isNameAutomatic = predefinedData.IsNameAutomatic;

        this.officer = new UnitOfficer(predefinedData.officer);

        this.units = new List<uint>(predefinedData.brigades.Length);
    }

    /// <summary>
    /// Reserves a fresh id with no strID; officer stays null and isStatic false.
    /// </summary>
    public DivisionController()
    {
        this.strID = string.Empty;
        this.id = IDManager.instance.ReserveID();

        this.divisionName = string.Empty;
        this.divisionUnitName = string.Empty;
        this.isNameAutomatic = true;

        this.units = new List<uint>(8);
    }

    /// <summary>
    /// The officer is deep-copied through its copy constructor when present; id and strID are
    /// copied, not reserved again.
    /// </summary>
    public DivisionController(DivisionController cloneObject)
    {
        this.strID = cloneObject.strID;
        this.id = cloneObject.id;
        this.divisionName = cloneObject.divisionName;
        this.divisionUnitName = cloneObject.divisionUnitName;
        this.isNameAutomatic = cloneObject.isNameAutomatic;
        this.isStatic = cloneObject.isStatic;

        this.officer = cloneObject.officer != null ?
            new UnitOfficer(cloneObject.officer) :
            null;
        this.officerDamage = cloneObject.officerDamage;

        var length = cloneObject.units.Count;
        this.units = new List<uint>(length);
        for (int i = 0; i < length; ++i)
        {
            this.units.Add(cloneObject.units[i]);
        }
    }

    /// <summary>
    /// Reads the version first and dispatches; any version other than 5 or 4 throws
    /// Save.NotSupportedVersion.
    /// </summary>
    public DivisionController(BinaryReader r)
    {
        var version = r.ReadUInt16();
        switch (version)
        {
            case VERSION:
                LoadCurrent(r);
                break;
            case 4:
                LoadV4(r);
                break;
            default:
                throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
        }
    }

    /// <summary>
    /// Same layout as version 5; the only difference is that a unit name of "Unnamed" is replaced
    /// by the officer's last name when an officer was saved.
    /// </summary>
    private void LoadV4(BinaryReader r)
    {
        this.strID = r.ReadString();
        this.id = r.ReadUInt32();
        this.divisionName = r.ReadString();
        this.divisionUnitName = r.ReadString();
        this.isNameAutomatic = r.ReadBoolean();
        this.isStatic = r.ReadBoolean();

        var hasOfficer = r.ReadBoolean();
        if (hasOfficer)
        {
            officer = new UnitOfficer(r);
            if(divisionUnitName == "Unnamed")
            {
                divisionUnitName = officer.LastName;
            }
        }

        this.officerDamage = r.ReadSingle();

        var length = r.ReadInt32();
        this.units = new List<uint>(length);
        for (int i = 0; i < length; ++i)
        {
            units.Add(r.ReadUInt32());
        }
    }

    /// <summary>
    /// Field order must match Write exactly.
    /// </summary>
    private void LoadCurrent(BinaryReader r)
    {
        this.strID = r.ReadString();
        this.id = r.ReadUInt32();
        this.divisionName = r.ReadString();
        this.divisionUnitName = r.ReadString();
        this.isNameAutomatic = r.ReadBoolean();
        this.isStatic = r.ReadBoolean();

        var hasOfficer = r.ReadBoolean();
        if (hasOfficer)
        {
            officer = new UnitOfficer(r);
        }

        this.officerDamage = r.ReadSingle();

        var length = r.ReadInt32();
        this.units = new List<uint>(length);
        for (int i = 0; i < length; ++i)
        {
            units.Add(r.ReadUInt32());
        }
    }

    /// <summary>
    /// Layout: version, strID, id, divisionName, divisionUnitName, isNameAutomatic, isStatic, an
    /// officer flag with the officer data, officerDamage, an int count and that many uint ids.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        w.Write(VERSION);
        w.Write(strID);
        w.Write(id);
        w.Write(divisionName);
        w.Write(divisionUnitName);
        w.Write(isNameAutomatic);
        w.Write(isStatic);

        // The flag tells the loader whether UnitOfficer data follows.
        var hasOfficer = officer != null;
        w.Write(hasOfficer);
        if (hasOfficer)
        {
            officer.Write(w);
        }

        w.Write(officerDamage);

        var length = units.Count;
        w.Write(length);
        for (int i = 0; i < length; ++i)
        {
            w.Write(units[i]);
        }
    }

    #endregion

    /// <summary>
    /// Matches the division's own id as well as any of its brigade ids.
    /// </summary>
    public bool Contains(uint id)
    {
        return this.id == id || units.Contains(id);
    }

    /// <summary>
    /// Adds to the caller's counters; kinds outside these four, supply included, are ignored.
    /// </summary>
    public void CalcBrigades(
        ref int infantryCount, ref int skirmisherCount,
        ref int cavalryCount, ref int artilleryCount)
    {
        for (int i = this.units.Count - 1; i >= 0; --i)
        {
            var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
            if (unit == null) continue;

            switch (unit.kind)
            {
                case EUnitKind.Infantry:
                    ++infantryCount;
                    break;
                case EUnitKind.Skirmish:
                    ++skirmisherCount;
                    break;
                case EUnitKind.Cavalry:
                    ++cavalryCount;
                    break;
                case EUnitKind.Artillery:
                    ++artilleryCount;
                    break;
            }
        }
    }

    /// <summary>
    /// Excludes artillery, matching CorpsController.Soldiers.
    /// </summary>
    public int Soldiers
    {
        get
        {
            var sum = 0;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                if (unit.kind == EUnitKind.Artillery) continue;

                sum += unit.IntHP;
            }
            return sum;
        }
    }

    public int SoldiersInfantry
    {
        get
        {
            var sum = 0;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                if (unit.kind != EUnitKind.Infantry &&
                    unit.kind != EUnitKind.Skirmish)
                    continue;

                sum += unit.IntHP;
            }
            return sum;
        }
    }

    public int SoldiersArtillery
    {
        get
        {
            var sum = 0;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                if (unit.kind != EUnitKind.Artillery) continue;

                sum += unit.IntHP;
            }
            return sum;
        }
    }

    public int SoldiersCavalry
    {
        get
        {
            var sum = 0;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                if (unit.kind != EUnitKind.Cavalry) continue;

                sum += unit.IntHP;
            }
            return sum;
        }
    }

    /// <summary>
    /// Counts weapons of artillery brigades, not their IntHP.
    /// </summary>
    public int Guns
    {
        get
        {
            var sum = 0;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                if (unit.kind != EUnitKind.Artillery) continue;

                sum += unit.WeaponCount;
            }
            return sum;
        }
    }

    /// <summary>
    /// total inflicted damage.
    /// </summary>
    public float TotalInflictedDamage
    {
        get
        {
            var sum = 0f;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;

                sum += unit.totalInflictedDamage;
            }
            return sum;
        }
    }

    /// <summary>
    /// Ordinal of this division's position in its owning corps: index 0 gives "1st", 1 gives "2nd",
    /// 2 gives "3rd" and 4 gives "5th". A division with no owning corps gets index 0 and shows
    /// "0th".
    /// </summary>
    public string NumberText
    {
        get
        {
            var corps = ArmyOrderController.instance.GetDivisionCorps(id);
            var index = corps != null ? corps.GetDivisionIndex(id) + 1 : 0;
            switch (index)
            {
                case 1: return "1st";
                case 2: return "2nd";
                case 3: return "3rd";
                default: return index + "th";
            }
        }
    }

    public string DivisionName
    {
        get
        {
            if (string.IsNullOrEmpty(divisionName))
            {
                return NumberText;
            }
            return divisionName;
        }
    }

    /// <summary>
    /// ClearCampaign
    /// </summary>
    /// <returns>true if this is must be remove</returns>
    public bool ClearCampaign()
    {
        // Campaign brigades are checked in PlayerController; in multi-day mode they are checked
        // with GetContainsUnit instead.
        var isMultiday = MultiDayController.instance != null;

        for (int i = units.Count - 1; i >= 0; --i)
        {
            if (isMultiday)
            {
                if (MultiDayController.instance.GetContainsUnit(units[i]) == null)
                    units.RemoveAt(i);
            }
            else
            {
                if (PlayerController.instance.GetBrigade(units[i]) == null)
                    units.RemoveAt(i);
            }
        }

        // Only an empty, non-static division asks to be removed; CorpsController.ClearCampaign
        // does the removal.
        return units.Count == 0 && !this.isStatic;
    }

    /// <summary>
    /// Appends brigade ids only, not the division id, and does not clear the list.
    /// </summary>
    public void AddBrigades(List<uint> list)
    {
        var length = units.Count;
        for (int i = 0; i < length; ++i)
        {
            list.Add(units[i]);
        }
    }

    /// <summary>
    /// With no general given, resolves the owning corps' commander; no corps, or a dead commander
    /// in multi-day mode, leaves it null, and units are still updated with that null.
    /// </summary>
    public void UpdateSkillsCamp(GeneralModelInitData general = null)
    {
        if (general == null)
        {
            var corps = ArmyOrderController.instance.GetDivisionCorps(id);
            if (corps != null)
            {
                if (MultiDayController.instance == null)
                {
                    general = PlayerController.instance.GetBrigade<GeneralModelInitData>(corps.id);
                }
                else
                {
                    var unit = MultiDayController.instance.GetUnit(corps.id);
                    if (unit.isAlive)
                        general = unit.initData as GeneralModelInitData;
                    else
                        general = null;
                }
            }
        }

        for (int i = units.Count - 1; i >= 0; --i)
        {
            UnitModelInitData unit;
            if (MultiDayController.instance == null)
            {
                unit = PlayerController.instance.GetBrigade<BrigadeModelInitData>(units[i]);
            }
            else
            {
                var unitBattle = MultiDayController.instance.GetUnit(units[i]);
                if (unitBattle.isAlive)
                    unit = unitBattle.initData;
                else
                    unit = null;
            }
            if (unit != null)
                unit.UpdateSkills(general);
        }
    }

    /// <summary>
    /// Scans the first unitsCount entries of UnitManager for units whose Division is this one and
    /// recomputes their skills; the general page refreshes only if one of them is selected by the
    /// player.
    /// </summary>
    public void UpdateSkillsBattle()
    {
        var units = MonoBehaviourSingleton<UnitManager>.instance.units;
        var unitsCount = MonoBehaviourSingleton<UnitManager>.instance.unitsCount;
        var isManagingPlayerUnit = false;
        for (int i = 0; i < unitsCount; ++i)
        {
            var unit = units[i];
            if (unit.Division != this) continue;

            unit.RecalcSkills();
            isManagingPlayerUnit |= MonoBehaviourSingleton<GameInputController>.instance.IsSelectedByPlayer(unit);
        }
        if (isManagingPlayerUnit)
        {
            BattleUIController.instance.pages.general.UpdateContent();
        }
    }

    /// <summary>
    /// Marks the officer dead before recomputing skills so the recalculation sees the loss. The
    /// message and advice appear only when the responsible unit is on the player's side.
    /// </summary>
    public void KillOfficer(UnitModel reasonUnit)
    {
        this.officer.dead = true;
        UpdateSkillsBattle();
        if (reasonUnit.Side == RuntimeVars.playerSide)
        {
            // Fills the rank and officer-name placeholders of the localized template.
            var message = I2.Loc.ScriptLocalization.Get("Battle/Message/OfficerKilled").Replace("{[RANK]}", this.officer.RankName).Replace("{[OFFICER_NAME]}", this.officer.OfficerName);
            BattleUIController.instance.pages.general.notificationPanel.AddNotification(reasonUnit.Side, message, reasonUnit.PositionV2, "OfficerKilled");
            if (AdvicerManager.instance != null) AdvicerManager.instance.PostAdvice("officer", reasonUnit.transform, reasonUnit.Side);
        }
    }

    /// <summary>
    /// Same flow as KillOfficer, but sets wounded and uses the wounded message and notification
    /// key.
    /// </summary>
    public void WoundOfficer(UnitModel reasonUnit)
    {
        this.officer.wounded = true;
        UpdateSkillsBattle();
        if (reasonUnit.Side == RuntimeVars.playerSide)
        {
            var message = I2.Loc.ScriptLocalization.Get("Battle/Message/OfficerWounded").Replace("{[RANK]}", this.officer.RankName).Replace("{[OFFICER_NAME]}", this.officer.OfficerName);
            BattleUIController.instance.pages.general.notificationPanel.AddNotification(reasonUnit.Side, message, reasonUnit.PositionV2, "OfficerWounded");
            if (AdvicerManager.instance != null) AdvicerManager.instance.PostAdvice("officer", reasonUnit.transform, reasonUnit.Side);
        }
    }
}
