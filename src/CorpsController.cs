/*
 * Models an army corps as a commander id, a list of brigade ids attached directly to the corps,
 * and a list of divisions that each hold their own brigade ids. The predefined-data constructor
 * registers every brigade with PlayerController and the corps with ArmyOrderController, then adds
 * a supply brigade. Other constructors build empty, copied or loaded corps, and the BinaryReader
 * constructor reads the same versioned layout that Write produces. Aggregate queries first walk
 * the direct units and then add each division's own total. Runtime lookups use MultiDayController
 * when it exists and PlayerController otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UI;

public class CorpsController
{
    #region Saving
    /// <summary>
    /// Write puts this first and the BinaryReader constructor checks it; only 0 is accepted, so a
    /// layout change needs a new value and a matching loader branch.
    /// </summary>
    private const ushort VERSION = 0;

    public string strID;
    /// <summary>
    /// Also used as the commander's unit id: Commander, AssignOrder, Contains, ClearCampaign and
    /// UpdateSkillsCamp all look this id up as a brigade.
    /// </summary>
    public uint id;

    private string corpsName;

    /// <summary>
    /// Brigades attached to the corps outside any division; CreateDefaultSupply appends its supply
    /// brigade here.
    /// </summary>
    public List<uint> units;
    public List<DivisionController> divisions;

    /// <summary>
    /// Order matters: AddCorps must run before CreateDefaultSupply, because that method reads the
    /// side back through GetCorpsSide(this.id).
    /// </summary>
    public CorpsController(PredefinedCorps predefinedCorps)
    {
        var general = predefinedCorps.general.BrigadeInitData;
        PlayerController.instance.AddBrigade(general);

        this.strID = predefinedCorps.StrID;
        this.id = IDManager.instance.ReserveID(strID);
        this.corpsName = Languages.GetValue(ELangFile.unitNames, strID + "_Corps");
        this.units = new List<uint>();
        this.divisions = new List<DivisionController>();

        for (int i = 0; i < predefinedCorps.units.Length; ++i)
        {
            var unit = predefinedCorps.units[i].BrigadeInitData;
            PlayerController.instance.AddBrigade(unit);
            units.Add(unit.id);
        }
        for (int i = 0, length = predefinedCorps.divisions.Length; i < length; ++i)
        {
            var divisionTemplate = predefinedCorps.divisions[i];
            // The template constructor only sizes the division's units list; the loop below
            // registers each brigade and fills that list.
            var division = new DivisionController(divisionTemplate);
            for (int j = 0; j < divisionTemplate.brigades.Length; ++j)
            {
                var unit = divisionTemplate.brigades[j].BrigadeInitData;
                PlayerController.instance.AddBrigade(unit);
                division.units.Add(unit.id);
            }
            divisions.Add(division);
        }
        ArmyOrderController.instance.AddCorps(this, general.entity.properties.side);

        this.CreateDefaultSupply();
    }

    /// <summary>
    /// Unlike the predefined constructor, this one registers no brigades, does not call AddCorps
    /// and creates no supply.
    /// </summary>
    public CorpsController(string strID)
    {
        this.strID = strID;
        this.id = IDManager.instance.ReserveID(strID);
        this.corpsName = Languages.GetValue(ELangFile.unitNames, strID + "_Corps");
        this.units = new List<uint>();
        this.divisions = new List<DivisionController>();
    }

    /// <summary>
    /// Takes the given id as is, without reserving it, and leaves strID and the name empty.
    /// </summary>
    public CorpsController(uint id)
    {
        this.strID = string.Empty;
        this.id = id;
        this.corpsName = string.Empty;
        this.units = new List<uint>();
        this.divisions = new List<DivisionController>();
    }

    /// <summary>
    /// Copies the id lists element by element and clones each division, so edits to the copy's
    /// lists do not touch the source; strID and id are shared, not reserved again.
    /// </summary>
    public CorpsController(CorpsController cloneObject)
    {
        this.strID = cloneObject.strID;
        this.id = cloneObject.id;
        this.corpsName = cloneObject.corpsName;

        var length = cloneObject.units.Count;
        this.units = new List<uint>(length);
        for (int i = 0; i < length; ++i)
        {
            this.units.Add(cloneObject.units[i]);
        }
        length = cloneObject.divisions.Count;
        this.divisions = new List<DivisionController>(length);
        for (int i = 0; i < length; ++i)
        {
            this.divisions.Add(new DivisionController(cloneObject.divisions[i]));
        }
    }

    /// <summary>
    /// Reads a ushort version first; any value other than VERSION throws Save.NotSupportedVersion
    /// before further data is read.
    /// </summary>
    public CorpsController(BinaryReader r)
    {
        var version = r.ReadUInt16();
        switch (version)
        {
            case VERSION:
                LoadCurrent(r);
                break;
            default:
                throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + version);
        }
    }

    /// <summary>
    /// Field order must match Write exactly: strID, id, name, an int count and that many uint ids,
    /// then an int count and that many self-versioned divisions.
    /// </summary>
    private void LoadCurrent(BinaryReader r)
    {
        this.strID = r.ReadString();
        this.id = r.ReadUInt32();

        this.corpsName = r.ReadString();

        var length = r.ReadInt32();
        this.units = new List<uint>(length);
        for (int i = 0; i < length; ++i)
        {
            this.units.Add(r.ReadUInt32());
        }
        length = r.ReadInt32();
        this.divisions = new List<DivisionController>(length);
        for (int i = 0; i < length; ++i)
        {
            this.divisions.Add(new DivisionController(r));
        }
    }

    public void Write(BinaryWriter w)
    {
        w.Write(VERSION);
        w.Write(strID);
        w.Write(id);

        w.Write(corpsName);
        int length = units.Count;
        w.Write(length);
        for (int i = 0; i < length; ++i)
        {
            w.Write(units[i]);
        }
        length = divisions.Count;
        w.Write(length);
        for (int i = 0; i < length; ++i)
        {
            divisions[i].Write(w);
        }
    }

    #endregion

    /// <summary>
    /// Tries BattleController first, then MultiDayController, then PlayerController; the `as` cast
    /// yields null when the unit found is not a general.
    /// </summary>
    public GeneralModelInitData Commander
    {
        get
        {
            if (BattleController.instance != null)
            {
                return BattleController.instance.GetUnit(id).initData as GeneralModelInitData;
            }
            if (MultiDayController.instance != null)
            {
                return MultiDayController.instance.GetUnit(id).initData as GeneralModelInitData;
            }
            return PlayerController.instance.GetBrigade<GeneralModelInitData>(id);
        }
    }

    /// <summary>
    /// Sets both refs only on a match, so on false the caller's values stay unchanged. The
    /// commander and direct units give a null division; a brigade inside a division returns that
    /// division.
    /// </summary>
    public bool AssignOrder(uint brigadeID, ref CorpsController corpsCtrl,
        ref DivisionController divisionCtrl)
    {
        if (this.id == brigadeID)
        {   // It's the commander :
            corpsCtrl = this;
            divisionCtrl = null;
            return true;
        }
        for (int j = this.units.Count - 1; j >= 0; --j)
        {
            if (this.units[j] == brigadeID)
            {
                corpsCtrl = this;
                divisionCtrl = null;
                return true;
            }
        }
        for (int j = this.divisions.Count - 1; j >= 0; --j)
        {
            var division = this.divisions[j];
            if (division.units.Contains(brigadeID))
            {
                corpsCtrl = this;
                divisionCtrl = division;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the list position, or -1 when absent; DivisionController.NumberText adds 1 to this
    /// to build the ordinal.
    /// </summary>
    public int GetDivisionIndex(uint divisionID)
    {
        for (int j = this.divisions.Count - 1; j >= 0; --j)
        {
            var division = this.divisions[j];
            if (division.id == divisionID)
            {
                return j;
            }
        }
        return -1;
    }

    /// <summary>
    /// Searches from the end, so with duplicate ids the last match is returned.
    /// </summary>
    public DivisionController GetDivision(uint divisionID)
    {
        for (int j = this.divisions.Count - 1; j >= 0; --j)
        {
            var division = this.divisions[j];
            if (division.id == divisionID)
            {
                return division;
            }
        }
        return null;
    }

    public DivisionController GetDivision(string strID)
    {
        for (int j = this.divisions.Count - 1; j >= 0; --j)
        {
            var division = this.divisions[j];
            if (division.strID == strID)
            {
                return division;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts only brigades inside divisions; the commander and direct units are excluded. Example:
    /// divisions of 4 and 3 with 2 direct units give 7.
    /// </summary>
    public int TotalBrigadesCount
    {
        get
        {
            var total = 0;
            for (int j = this.divisions.Count - 1; j >= 0; --j)
            {
                total += this.divisions[j].units.Count;
            }
            return total;
        }
    }

    /// <summary>
    /// DivisionController.Contains also matches the division's own id, so passing a division id
    /// returns that division.
    /// </summary>
    public DivisionController GetUnitDivision(uint unitID)
    {
        for (int i = this.divisions.Count - 1; i >= 0; --i)
        {
            var division = this.divisions[i];
            if (division.Contains(unitID))
            {
                return division;
            }
        }
        return null;
    }

    public string CorpsName
    {
        get
        {
            return corpsName;
        }
        set
        {
            this.corpsName = value;
        }
    }

    /// <summary>
    /// True for the commander id, a direct unit, a division id or a brigade in any division.
    /// </summary>
    public bool Contains(uint unitID)
    {
        if (id == unitID)
        {
            return true;
        }
        if (units.Contains(unitID))
        {
            return true;
        }
        for (int i = this.divisions.Count - 1; i >= 0; --i)
        {
            var division = this.divisions[i];
            if (division.id == unitID || division.units.Contains(unitID))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds to the caller's counters without resetting them, so they must start at zero.
    /// Unavailable units are skipped; divisions get no supply counter.
    /// </summary>
    public void CalcBrigades(
        ref int infantryCount, ref int skirmisherCount,
        ref int cavalryCount, ref int artilleryCount, ref int supplyCount)
    {
        for (int i = this.units.Count - 1; i >= 0; --i)
        {
            var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
            if (unit == null) continue;

            // Checked before kind, so a supply brigade never reaches the kind counters; it counts
            // only while currentSupplyCost is above 0.
            var supply = unit as SupplyModelInitData;
            if (supply != null)
            {
                if (supply.currentSupplyCost > 0)
                {
                    ++supplyCount;
                }
                continue;
            }
            if (unit.kind == EUnitKind.Infantry)
            {
                ++infantryCount;
                continue;
            }
            if (unit.kind == EUnitKind.Skirmish)
            {
                ++skirmisherCount;
                continue;
            }
            if (unit.kind == EUnitKind.Cavalry)
            {
                ++cavalryCount;
                continue;
            }
            if (unit.kind == EUnitKind.Artillery)
            {
                ++artilleryCount;
                continue;
            }
        }
        for (int i = this.divisions.Count - 1; i >= 0; --i)
        {
            this.divisions[i].CalcBrigades(ref infantryCount, ref skirmisherCount,
                ref cavalryCount, ref artilleryCount);
        }
    }

    /// <summary>
    /// Sums IntHP over every kind except artillery, so an infantry brigade of 800 plus a battery of
    /// 120 gives 800.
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
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].Soldiers;
            }
            return sum;
        }
    }

    /// <summary>
    /// Skirmishers are counted together with infantry here.
    /// </summary>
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
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].SoldiersInfantry;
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
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].SoldiersArtillery;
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
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].SoldiersCavalry;
            }
            return sum;
        }
    }

    /// <summary>
    /// Sums WeaponCount of artillery brigades rather than their IntHP.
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
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].Guns;
            }
            return sum;
        }
    }

    /// <summary>
    /// total inflicted damage.
    /// </summary>
    public float TotalInflictedDamage
    {
        // Includes every kind, artillery and supply included; unavailable units add nothing.
        get
        {
            var sum = 0f;
            for (int i = this.units.Count - 1; i >= 0; --i)
            {
                var unit = UnitModelInitData.GetIfAvailable(this.units[i]);
                if (unit == null) continue;
                sum += unit.totalInflictedDamage;
            }
            for (int i = this.divisions.Count - 1; i >= 0; --i)
            {
                sum += this.divisions[i].TotalInflictedDamage;
            }
            return sum;
        }
    }

    /// <summary>
    /// Returns true as soon as the commander is missing, without pruning anything, so the caller
    /// can drop the whole corps. Otherwise it drops missing direct units and divisions whose own
    /// ClearCampaign returns true, and returns false even if nothing is left.
    /// </summary>
    public bool ClearCampaign()
    {
        bool isMultiday = MultiDayController.instance != null;
        if (isMultiday)
        {
            if (MultiDayController.instance.GetUnit(id) == null)
                return true;
        }
        else
        {
            if (PlayerController.instance.GetBrigade(id) == null)
                return true;
        }

        // Iterates backwards so RemoveAt does not shift an unvisited element into the current
        // index.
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
        for (int i = divisions.Count - 1; i >= 0; --i)
        {
            if (divisions[i].ClearCampaign())
            {
                divisions.RemoveAt(i);
            }
        }
        return false;
    }

    /// <summary>
    /// Appends the commander, the direct units and then each division's brigades without clearing
    /// the list; division ids themselves are not added.
    /// </summary>
    public void AddBrigades(List<uint> list)
    {
        list.Add(id);
        int length = units.Count;
        for (int i = 0; i < length; ++i)
        {
            list.Add(units[i]);
        }
        length = divisions.Count;
        for (int i = 0; i < length; ++i)
        {
            divisions[i].AddBrigades(list);
        }
    }

    /// <summary>
    /// Returns false when a supply brigade already exists; in multi-day mode a dead one does not
    /// count. Otherwise it creates one, records it in units and returns true.
    /// </summary>
    public bool CreateDefaultSupply()
    {
        // early return
        for (int i = units.Count - 1; i >= 0; --i)
        {
            var unitID = units[i];
            if (MultiDayController.instance == null)
            {
                var brigade = PlayerController.instance.GetBrigade(unitID);
                if (brigade is SupplyModelInitData)
                {
                    return false;
                }
                continue;
            }
            var unit = MultiDayController.instance.GetUnit(unitID);
            if (unit.isAlive && unit.initData is SupplyModelInitData)
            {
                return false;
            }
        }

        // Create new one
        ESide side = ArmyOrderController.instance.GetCorpsSide(this.id);
        var supply = new SupplyModelInitData(side);
        this.units.Add(supply.ID);

        // Only the player's side registers it with PlayerController; in multi-day mode it is also
        // added to the battle data's units.
        if(side == RuntimeVars.playerSide)
        {
            PlayerController.instance.AddBrigade(supply);
        }
        if (MultiDayController.instance != null)
        {
            MultiDayController.instance.data.units.Add(new BattleUnit(supply));
        }
        return true;
    }

    /// <summary>
    /// The player's side pays gold: cost = min(ceil(max - current), Gold). Example: max 100,
    /// current 37.5 and Gold 50 give a cost of 63, current 100.5 clamped to 100, and Gold 50 minus
    /// 63 leaves -13... with Gold 20, the cost is 20 and current becomes 57.5. Other sides refill
    /// for free.
    /// </summary>
    public void RefuelSupply()
    {
        for (int i = units.Count - 1; i >= 0; --i)
        {
            var unitID = units[i];
            SupplyModelInitData supply;
            if (MultiDayController.instance == null)
            {
                supply = PlayerController.instance.GetBrigade<SupplyModelInitData>(unitID);
            }
            else
            {
                var unit = MultiDayController.instance.GetUnit(unitID);
                if (!unit.isAlive) continue;

                supply = unit.initData as SupplyModelInitData;
            }
            if (supply == null) continue;
            if (supply.currentSupplyCost >= supply.maxSupplyCost) continue;

            if (supply.Side == RuntimeVars.playerSide)
            {
                int gold = Mathf.Min(Mathf.CeilToInt(supply.maxSupplyCost - supply.currentSupplyCost), PlayerController.instance.Gold);
                supply.currentSupplyCost += gold;
                // Needed because rounding the shortfall up can push current past max.
                if (supply.currentSupplyCost > supply.maxSupplyCost)
                    supply.currentSupplyCost = supply.maxSupplyCost;
                PlayerController.instance.Gold -= gold;
            }
            else
            {
                supply.currentSupplyCost = supply.maxSupplyCost;
            }
        }
    }

    /// <summary>
    /// Clears the list first, then adds each live supply brigade among the direct units, visiting
    /// them from the last to the first.
    /// </summary>
    public void GetSuppliers(List<SupplyModelInitData> suppliers)
    {
        suppliers.Clear();
        for (int i = units.Count - 1; i >= 0; --i)
        {
            var unitID = units[i];
            SupplyModelInitData supply;
            if (MultiDayController.instance == null)
            {
                supply = PlayerController.instance.GetBrigade<SupplyModelInitData>(unitID);
            }
            else
            {
                var unit = MultiDayController.instance.GetUnit(unitID);
                if (!unit.isAlive) continue;

                supply = unit.initData as SupplyModelInitData;
            }
            if (supply == null) continue;
            suppliers.Add(supply);
        }
    }

    /// <summary>
    /// The general is updated with itself, then each direct unit and each division with that
    /// general. A null general (dead in multi-day mode) makes DivisionController.UpdateSkillsCamp
    /// look the commander up again.
    /// </summary>
    public void UpdateSkillsCamp()
    {
        GeneralModelInitData general;
        if (MultiDayController.instance == null)
        {
            general = PlayerController.instance.GetBrigade<GeneralModelInitData>(id);
        }
        else
        {
            var unit = MultiDayController.instance.GetUnit(id);
            if (unit.isAlive)
                general = unit.initData as GeneralModelInitData;
            else
                general = null;
        }
        if (general != null)
            general.UpdateSkills(general);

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
        for (int i = divisions.Count - 1; i >= 0; --i)
        {
            divisions[i].UpdateSkillsCamp(general);
        }
    }
}
