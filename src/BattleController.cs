/*
 * Keeps one shared list of battle records (BattleUnit entries that wrap unit init data with alive,
 * retreat and spawn flags) plus saved actions, and reconciles that list with the live units held
 * by UnitManager. Corps, division, brigade and scout requests walk down that hierarchy and gather
 * init data to spawn. The Add* path splits results into oldUnits (records flagged as spawned in
 * the day) and newUnits, while the Create* path keeps only records not yet spawned in the day.
 * Units already on the field are skipped, though their scouts may still be gathered. Init must run
 * before instance is used; Init and GetData copy Data, while Units exposes the stored list itself.
 */
using System.Collections.Generic;
using System.IO;
using GOAP;

public class BattleController
{
    /// <summary>
    /// Set by Init and cleared by Destroy.
    /// </summary>
    public static BattleController instance;

    Data data;

    /// <summary>
    /// Private, so instances come only from Init; the incoming Data is copied through Data's copy
    /// constructor, which rebuilds each unit record, so later edits to the caller's object do not
    /// reach this controller.
    /// </summary>
    BattleController(Data data)
    {
        this.data = new Data(data);
    }

    public static void Init(Data data)
    {
        instance = new BattleController(data);
        UnityEngine.Debug.Log("BattleController <color=green>Inited</color>");
    }

    public void Destroy()
    {
        // Only the static reference is cleared; the stored records are left as they are.
        instance = null;

        UnityEngine.Debug.Log(GetType() + " <color=magenta> is Destroyed </color>");
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so callers that add or remove entries change
    /// this controller's state.
    /// </summary>
    public List<BattleUnit> Units { get { return data.units; } }

    /// <summary>
    /// Finds a record whose init data has exactly this id, searching from the end. If none exists
    /// but PlayerController has a brigade with that id, a clone of it with skills refreshed using
    /// null is wrapped as an alive, never-spawned record and appended, so a lookup can grow the
    /// list. Returns null only when neither source knows the id.
    /// </summary>
    public BattleUnit GetUnit(uint id)
    {
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var unit = data.units[i];
            if (unit.initData.id == id)
                return unit;
        }

        var playerBrigade = PlayerController.instance.GetBrigade(id);
        if (playerBrigade != null)
        {
            playerBrigade = playerBrigade.CloneBrigade();
            playerBrigade.UpdateSkills(null);
            var battleUnit = new BattleUnit(playerBrigade);
            data.units.Add(battleUnit);
            return battleUnit;
        }

        return null;
    }

    /// <summary>
    /// Works like GetUnit, but matches any record whose init data Contains the id, so a brigade id
    /// can return the division record that holds it.
    /// </summary>
    public BattleUnit GetContainsUnit(uint id)
    {
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var unit = data.units[i];
            if (unit.initData.Contains(id))
                return unit;
        }

        var playerBrigade = PlayerController.instance.GetBrigade(id);
        if (playerBrigade != null)
        {
            playerBrigade = playerBrigade.CloneBrigade();
            playerBrigade.UpdateSkills(null);
            var battleUnit = new BattleUnit(playerBrigade);
            data.units.Add(battleUnit);
            return battleUnit;
        }

        return null;
    }

    /// <summary>
    /// When the new unit is a division and a record with the same id already exists, that record is
    /// replaced by one record per brigade it held, and then the new division is appended. Example:
    /// old division 7 holding brigades A and B becomes records A and B, followed by the new
    /// division 7.
    /// </summary>
    public void AddUnit(BattleUnit unit)
    {
        var division = unit.initData as DivisionModelInitData;
        if (division != null)
        {
            var lastBattleUnit = GetUnit(unit.initData.id);
            if (lastBattleUnit != null)
            {
                data.units.Remove(lastBattleUnit);

                var brigades = ((DivisionModelInitData)lastBattleUnit.initData).brigades;
                for (int i = brigades.Count - 1; i >= 0; i--)
                {
                    // Each split-out brigade keeps the brigade data object of the removed division
                    // and copies its flags.
                    data.units.Add(new BattleUnit(brigades[i], lastBattleUnit));
                }
            }
        }
        data.units.Add(unit);
    }

    /// <summary>
    /// Drops whatever UnitManager now holds on the field. A plain record is removed when its ID is
    /// found there. A division record loses each brigade found there, and is then removed when
    /// empty, collapses to its sole brigade when one is left, or gets fresh division data when any
    /// brigade was dropped. Example: a division of A, B and C where B is on the field becomes a new
    /// division of A and C. Backward loops keep RemoveAt from skipping entries.
    /// </summary>
    public void RemoveBattleUnits()
    {
        var unitManager = UnitManager.instance;
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var battleUnit = data.units[i];
            var division = battleUnit.initData as DivisionModelInitData;
            if (division != null)
            {
                // Set only when a brigade is dropped, so an untouched division of two or more
                // brigades keeps its existing data object.
                var isDivisionChanged = false;
                for (int k = division.brigades.Count - 1; k >= 0 ; k--)
                {
                    if (unitManager.GetContainsUnit(division.brigades[k].ID) != null)
                    {
                        division.brigades.RemoveAt(k);
                        isDivisionChanged = true;
                    }
                }
                if (division.brigades.Count <= 0)
                {
                    data.units.RemoveAt(i);
                }
                else if (division.brigades.Count == 1)
                {
                    battleUnit.initData = division.brigades[0];
                }
                else if (isDivisionChanged)
                {
                    battleUnit.initData = new DivisionModelInitData(division.brigades);
                }
            }
            else if (unitManager.GetContainsUnit(battleUnit.initData.ID) != null)
            {
                data.units.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Keeps only records that have spawned in battle; the backward loop lets RemoveAt run without
    /// skipping entries.
    /// </summary>
    public void RemoveNotSpawned()
    {
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            if (!data.units[i].isSpawnedInBattle)
            {
                data.units.RemoveAt(i);
            }
        }
    }

    #region Corps

    /// <summary>
    /// The corps id itself goes through AddBrigade first, then each division, then each unit listed
    /// directly under the corps, all filling the same old and new lists.
    /// </summary>
    public void AddCorps(CorpsController corps, List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits, bool tryCreateDivisions)
    {
        AddBrigade(corps.id, oldUnits, newUnits);

        int count = corps.divisions.Count;
        for (int i = 0; i < count; i++)
            AddDivision(corps.divisions[i], oldUnits, newUnits, tryCreateDivisions);

        count = corps.units.Count;
        for (int i = 0; i < count; i++)
            AddBrigade(corps.units[i], oldUnits, newUnits);
    }

    /// <summary>
    /// Follows the same order as AddCorps, but uses the Create path, which gathers into a single
    /// list.
    /// </summary>
    public void CreateCorps(CorpsController corps, List<UnitModelInitData> units, bool tryCreateDivisions = true)
    {
        CreateBrigade(corps.id, units);

        int count = corps.divisions.Count;
        for (int i = 0; i < count; i++)
            CreateDivision(corps.divisions[i], units, tryCreateDivisions);

        count = corps.units.Count;
        for (int i = 0; i < count; i++)
            CreateBrigade(corps.units[i], units);
    }

    #endregion

    #region Division

    public void AddDivision(DivisionController division, List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits, bool tryCreateDivision)
    {
        // Entry counts are kept so that SortByKind receives the index where this call's additions
        // begin.
        int oldStartCount = oldUnits.Count;
        int newStartCount = newUnits.Count;

        var divisionID = division.id;
        // The division is already on the field, so each of its brigades goes through AddBrigade on
        // its own; for field units that only gathers scouts.
        if (UnitManager.instance.GetUnit(divisionID) != null)
        {
            for (int i = division.units.Count - 1; i >= 0; i--)
                AddBrigade(division.units[i], oldUnits, newUnits);
        }
        else
        {
            var tempUnits = new List<UnitModelInitData>();
            bool isAddedInNew;
            var lastDivision = GetUnit(divisionID);
            if (lastDivision != null)
            {
                // Everything gathered for a known division goes to newUnits if its record was not
                // spawned in the day, and to oldUnits otherwise.
                isAddedInNew = !lastDivision.isSpawnedInDay;
                // Only a living, uncaptured division regroups its former brigades. They pass
                // through AddBrigade with tempUnits standing in for newUnits, so that they can be
                // rebuilt into a division below.
                if (lastDivision.isAlive && !lastDivision.initData.IsCaptured)
                {
                    for (int j = division.units.Count - 1; j >= 0; j--)
                    {
                        if (((DivisionModelInitData)lastDivision.initData).Contains(division.units[j]))
                            AddBrigade(division.units[j], oldUnits, tempUnits);
                    }
                }
                // For brigades already inside the previous division, only their scouts are handled
                // here, unless the loop above already did so. Brigades that joined since then are
                // added one by one.
                for (int j = division.units.Count - 1; j >= 0; j--)
                {
                    var id = division.units[j];
                    var brigade = ((DivisionModelInitData)lastDivision.initData).GetBrigade(id);
                    if (brigade != null)
                    {
                        if (brigade.scoutId != uint.MaxValue && !brigade.canCreateScout && (!lastDivision.isAlive || lastDivision.initData.IsCaptured))
                            AddScout(brigade.scoutId, oldUnits, newUnits);
                    }
                    else
                        AddBrigade(id, oldUnits, newUnits);
                }
            }
            else
            {
                // With no previous record the group counts as new. When tryCreateDivision is
                // false, brigades skip regrouping and go straight to newUnits.
                isAddedInNew = true;
                for (int j = division.units.Count - 1; j >= 0; j--)
                    AddBrigade(division.units[j], oldUnits, tryCreateDivision ? tempUnits : newUnits);
            }

            if (tempUnits.Count > 0)
            {
                // Regrouping: every non-infantry entry leaves tempUnits and is added on its own.
                // The remaining infantry become one new division when there are two or more, or
                // are added alone when only one is left. Example: tempUnits of infantry A, cavalry
                // B and infantry C gives B alone plus a division of A and C.
                for (int i = tempUnits.Count - 1; i >= 0; i--)
                {
                    var unit = tempUnits[i];
                    if (unit.kind != EUnitKind.Infantry)
                    {
                        if (isAddedInNew)
                            newUnits.Add(unit);
                        else
                            oldUnits.Add(unit);
                        tempUnits.RemoveAt(i);
                    }
                }
                int tempCount = tempUnits.Count;
                if (tempCount > 1)
                {
                    // The cast expects every entry left in tempUnits to be brigade data.
                    var tempList = new List<BrigadeModelInitData>(tempCount);
                    for (int i = 0; i < tempCount; i++)
                        tempList.Add((BrigadeModelInitData)tempUnits[i]);
                    if (isAddedInNew)
                        newUnits.Add(new DivisionModelInitData(tempList));
                    else
                        oldUnits.Add(new DivisionModelInitData(tempList));
                }
                else if (tempCount > 0)
                {
                    if (isAddedInNew)
                        newUnits.Add(tempUnits[0]);
                    else
                        oldUnits.Add(tempUnits[0]);
                }
            }
        }
        UnitModelInitDataUtils.SortByKind(oldUnits, oldStartCount);
        UnitModelInitDataUtils.SortByKind(newUnits, newStartCount);
    }

    /// <summary>
    /// Create-path counterpart of AddDivision: it gathers into units only, and records spawned in
    /// the day contribute no data.
    /// </summary>
    public void CreateDivision(DivisionController division, List<UnitModelInitData> units, bool tryCreateDivision)
    {
        int startCount = units.Count;

        var divisionID = division.id;
        if (UnitManager.instance.GetUnit(divisionID) != null)
        {
            for (int i = division.units.Count - 1; i >= 0; i--)
                CreateBrigade(division.units[i], units);
        }
        else
        {
            var lastDivision = GetUnit(divisionID);
            if (lastDivision != null)
            {
                var lastDivisionData = (DivisionModelInitData)lastDivision.initData;
                // A living, uncaptured previous division that has not spawned in the day is
                // rebuilt from its own stored brigades, minus any now on the field. One brigade
                // left is added alone, several become a new division, and none adds nothing. This
                // uses the stored brigades, not division.units.
                if (lastDivision.isAlive && !lastDivision.initData.IsCaptured && !lastDivision.isSpawnedInDay)
                {
                    int lastCount = lastDivisionData.brigades.Count;
                    var brigadesInUnits = new List<BrigadeModelInitData>(lastCount);
                    for (int i = 0; i < lastCount; i++)
                    {
                        var brigadeData = lastDivisionData.brigades[i];
                        if (UnitManager.instance.GetContainsUnit(brigadeData.ID) == null)
                            brigadesInUnits.Add(brigadeData);
                    }
                    if (brigadesInUnits.Count == 1)
                        units.Add(brigadesInUnits[0]);
                    else if (brigadesInUnits.Count > 1)
                        units.Add(new DivisionModelInitData(brigadesInUnits));
                }
                // Brigades still in the previous division contribute only their scout, when they
                // have one and canCreateScout is false. Brigades that joined since then go through
                // CreateBrigade.
                for (int i = division.units.Count - 1; i >= 0; i--)
                {
                    var id = division.units[i];
                    if (lastDivisionData.Contains(id))
                    {
                        var brigadeData = lastDivisionData.GetBrigade(id);
                        if (!brigadeData.canCreateScout && brigadeData.scoutId != uint.MaxValue)
                            CreateScout(brigadeData.scoutId, units);
                    }
                    else
                        CreateBrigade(id, units);
                }
            }
            else
            {
                // With no previous record, this regroups the same way as AddDivision, with every
                // result going into units.
                var tempUnits = new List<UnitModelInitData>();
                for (int i = division.units.Count - 1; i >= 0; i--)
                    CreateBrigade(division.units[i], tryCreateDivision ? tempUnits : units);

                if (tempUnits.Count > 0)
                {
                    for (int i = tempUnits.Count - 1; i >= 0; i--)
                    {
                        var unit = tempUnits[i];
                        if (unit.kind != EUnitKind.Infantry)
                        {
                            units.Add(unit);
                            tempUnits.RemoveAt(i);
                        }
                    }

                    int tempCount = tempUnits.Count;
                    if (tempCount > 1)
                    {
                        var tempList = new List<BrigadeModelInitData>(tempCount);
                        for (int i = 0; i < tempCount; i++)
                            tempList.Add((BrigadeModelInitData)tempUnits[i]);
                        units.Add(new DivisionModelInitData(tempList));
                    }
                    else if (tempCount > 0)
                        units.Add(tempUnits[0]);
                }
            }
        }
        UnitModelInitDataUtils.SortByKind(units, startCount);
    }

    #endregion

    #region Brigade

    /// <summary>
    /// A brigade on the field, alone or inside a division, only has its scout followed; any other
    /// field type throws. Otherwise its record is found through GetContainsUnit. When that record
    /// is alive and uncaptured, its data goes to oldUnits if spawned in the day and to newUnits if
    /// not. Supply data also needs currentSupplyCost above zero. For brigade data the scout is
    /// followed even when the brigade is dead or captured, and uint.MaxValue as scoutId means there
    /// is no scout.
    /// </summary>
    public void AddBrigade(uint brigadeID, List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits)
    {
        var containsUnit = UnitManager.instance.GetContainsUnit(brigadeID);
        if (containsUnit != null)
        {
            if (containsUnit is BrigadeModel)
            {
                if (!containsUnit.canCreateScout)
                {
                    var brigadeModel = (BrigadeModel)containsUnit;
                    if (brigadeModel.scoutId != uint.MaxValue)
                        AddScout(brigadeModel.scoutId, oldUnits, newUnits);
                }
            }
            else if (containsUnit is DivisionModel)
            {
                var brigadeModel = ((DivisionModel)containsUnit).GetBrigade(brigadeID);
                if (!brigadeModel.canCreateScout && brigadeModel.scoutId != uint.MaxValue)
                    AddScout(brigadeModel.scoutId, oldUnits, newUnits);
            }
            else
                throw new System.Exception("Unknown unit type " + containsUnit.GetType());
        }
        else
        {
            // GetContainsUnit may append a record cloned from a player brigade when no stored
            // record holds the id.
            var containsBattleUnit = GetContainsUnit(brigadeID);
            if (containsBattleUnit.initData is SupplyModelInitData)
            {
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured)
                {
                    var supplyData = (SupplyModelInitData)containsBattleUnit.initData;
                    if (supplyData.currentSupplyCost > 0.0f)
                    {
                        if (containsBattleUnit.isSpawnedInDay)
                            oldUnits.Add(supplyData);
                        else
                            newUnits.Add(supplyData);
                    }
                }
            }
            else if (containsBattleUnit.initData is BrigadeModelInitData)
            {
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured)
                {
                    if (containsBattleUnit.isSpawnedInDay)
                        oldUnits.Add(containsBattleUnit.initData);
                    else
                        newUnits.Add(containsBattleUnit.initData);
                }
                if (!containsBattleUnit.initData.canCreateScout)
                {
                    var brigadeData = (BrigadeModelInitData)containsBattleUnit.initData;
                    if (brigadeData.scoutId != uint.MaxValue)
                        AddScout(brigadeData.scoutId, oldUnits, newUnits);
                }
            }
            else if (containsBattleUnit.initData is DivisionModelInitData)
            {
                var divisionData = (DivisionModelInitData)containsBattleUnit.initData;
                // For a division record only the matching brigade's data is gathered, not the
                // whole division.
                var brigade = divisionData.GetBrigade(brigadeID);
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured)
                {
                    if (containsBattleUnit.isSpawnedInDay)
                        oldUnits.Add(brigade);
                    else
                        newUnits.Add(brigade);
                }

                if (!brigade.canCreateScout && brigade.scoutId != uint.MaxValue)
                    AddScout(brigade.scoutId, oldUnits, newUnits);
            }
            else
                throw new System.Exception("Unknown type " + containsBattleUnit.initData.GetType());
        }
    }

    /// <summary>
    /// Create-path twin of AddBrigade with the same checks, except that data is gathered only from
    /// records not spawned in the day, into the single units list.
    /// </summary>
    public void CreateBrigade(uint brigadeID, List<UnitModelInitData> units)
    {
        var containsUnit = UnitManager.instance.GetContainsUnit(brigadeID);
        if (containsUnit != null)
        {
            if (containsUnit is BrigadeModel)
            {
                if (!containsUnit.canCreateScout)
                {
                    var brigadeModel = (BrigadeModel)containsUnit;
                    if (brigadeModel.scoutId != uint.MaxValue)
                        CreateScout(brigadeModel.scoutId, units);
                }
            }
            else if (containsUnit is DivisionModel)
            {
                var brigadeModel = ((DivisionModel)containsUnit).GetBrigade(brigadeID);
                if (!brigadeModel.canCreateScout && brigadeModel.scoutId != uint.MaxValue)
                    CreateScout(brigadeModel.scoutId, units);
            }
            else
                throw new System.Exception("Unknown unit type " + containsUnit.GetType());
        }
        else
        {
            var containsBattleUnit = GetContainsUnit(brigadeID);
            if (containsBattleUnit.initData is SupplyModelInitData)
            {
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured && !containsBattleUnit.isSpawnedInDay)
                {
                    var supplyData = (SupplyModelInitData)containsBattleUnit.initData;
                    if (supplyData.currentSupplyCost > 0.0f)
                        units.Add(supplyData);
                }
            }
            else if (containsBattleUnit.initData is BrigadeModelInitData)
            {
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured && !containsBattleUnit.isSpawnedInDay)
                    units.Add(containsBattleUnit.initData);
                if (!containsBattleUnit.initData.canCreateScout)
                {
                    var brigadeData = (BrigadeModelInitData)containsBattleUnit.initData;
                    if (brigadeData.scoutId != uint.MaxValue)
                        CreateScout(brigadeData.scoutId, units);
                }
            }
            else if (containsBattleUnit.initData is DivisionModelInitData)
            {
                var divisionData = (DivisionModelInitData)containsBattleUnit.initData;
                var brigade = divisionData.GetBrigade(brigadeID);
                if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured && !containsBattleUnit.isSpawnedInDay)
                    units.Add(brigade);

                if (!brigade.canCreateScout && brigade.scoutId != uint.MaxValue)
                    CreateScout(brigade.scoutId, units);
            }
            else
                throw new System.Exception("Unknown type " + containsBattleUnit.initData.GetType());
        }
    }

    #endregion

    #region Scout

    /// <summary>
    /// A scout already on the field adds nothing. Otherwise its record is found by exact id through
    /// GetUnit and, if alive and uncaptured, a CloneUnit of its data goes to oldUnits or newUnits
    /// according to isSpawnedInDay.
    /// </summary>
    public void AddScout(uint scoutId, List<UnitModelInitData> oldUnits, List<UnitModelInitData> newUnits)
    {
        var scout = UnitManager.instance.GetContainsUnit(scoutId);
        if (scout != null)
            return;
        var containsBattleUnit = GetUnit(scoutId);
        if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured)
        {
            if (containsBattleUnit.isSpawnedInDay)
                oldUnits.Add(containsBattleUnit.initData.CloneUnit());
            else
                newUnits.Add(containsBattleUnit.initData.CloneUnit());
        }
    }

    /// <summary>
    /// Same lookup as AddScout, but only a record not spawned in the day contributes.
    /// </summary>
    public void CreateScout(uint scoutId, List<UnitModelInitData> units)
    {
        var scout = UnitManager.instance.GetContainsUnit(scoutId);
        if (scout != null)
            return;

        var containsBattleUnit = GetUnit(scoutId);
        if (containsBattleUnit.isAlive && !containsBattleUnit.initData.IsCaptured && !containsBattleUnit.isSpawnedInDay)
            units.Add(containsBattleUnit.initData.CloneUnit());
    }

    #endregion

    /// <summary>
    /// Moves records onto the field. Each alive record spawned in the day whose position lies
    /// inside the terrain's game field bounds, and whose data allows spawning in the mission, is
    /// removed from the list and passed to UnitManager.CreateUnit; all others stay. The backward
    /// loop keeps RemoveAt from skipping entries.
    /// </summary>
    public void SpawnUnitsInGameFieldBounds()
    {
        var unitManager = UnitManager.instance;
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var battleUnit = data.units[i];
            if (!battleUnit.isAlive || !battleUnit.isSpawnedInDay)
                continue;
            var initData = battleUnit.initData;
            if (!TerrainController.instance.InGameFieldBounds(initData.position) || !initData.CanSpawnInMission)
                continue;

            data.units.RemoveAt(i);

            unitManager.CreateUnit(initData);
        }
    }

    /// <summary>
    /// Clears isSpawnedInDay on every record. After this the Create path accepts all of them, and
    /// the Add path sends them to newUnits.
    /// </summary>
    public void ResetSpawnedState()
    {
        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            data.units[i].isSpawnedInDay = false;
        }
    }

    /// <summary>
    /// Sets morale to 1 and current ammunition to its total for the first unitsCount entries of
    /// UnitManager's units, then does the same for records that are alive and spawned in battle.
    /// </summary>
    public void ResetMoraleAndRefuelAmmunition()
    {
        var unitManager = UnitManager.instance;
        var aliveAndDeads = unitManager.units;
        for (int i = unitManager.unitsCount - 1; i >= 0; i--)
        {
            var unit = aliveAndDeads[i];
            unit.morale = 1;
            unit.ammunitionCurrentCost = unit.ammunitionTotalCost;
        }

        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var battleUnit = data.units[i];
            if (!battleUnit.isAlive || !battleUnit.isSpawnedInBattle)
                continue;
            battleUnit.initData.morale = 1;
            battleUnit.initData.ammunitionCurrentCost = battleUnit.initData.ammunitionTotalCost;
        }
    }

    public Save.Actions Actions { get { return data.actions; } }


    /// <summary>
    /// Builds one BattleUnit per brigade from two sources. Field units come from UnitManager's
    /// aliveAndDeads: brigades are wrapped, and divisions are expanded after UpdateBrigades, with
    /// each brigade taking the division's state. Stored records follow: brigade records are added
    /// as they are, and division records are expanded. Scouts from both sources are then attached
    /// to the brigade whose ID equals ownerUnitID, and a scout with no owner throws. Attachment
    /// acts on stored brigade data, not on a copy.
    /// </summary>
    public List<BattleUnit> GetGatherBrigades()
    {
        var scouts = new List<ScoutModelInitData>();
        var brigadeUnits = new List<BattleUnit>(100);

        int unitsCount = UnitManager.instance.aliveAndDeadsCount;
        UnitModel[] units = UnitManager.instance.aliveAndDeads;
        for (int i = 0; i < unitsCount; i++)
        {
            UnitModel unit = units[i];
            if (unit is BrigadeModel)
            {
                brigadeUnits.Add(new BattleUnit(unit));
            }
            else if (unit is DivisionModel)
            {
                var division = (DivisionModel)unit;
                division.UpdateBrigades();
                for (int j = division.brigades.Count - 1; j >= 0; j--)
                {
                    brigadeUnits.Add(new BattleUnit(division.brigades[j], division));
                }
            }
            else if (unit is ScoutModel)
            {
                // Field scouts are turned into init data so that both sources are attached the
                // same way.
                scouts.Add((ScoutModelInitData)unit.CreateInitData());
            }
        }

        for (int i = data.units.Count - 1; i >= 0; i--)
        {
            var battleUnit = data.units[i];
            if (battleUnit.initData is BrigadeModelInitData)
            {
                brigadeUnits.Add(battleUnit);
            }
            else if (battleUnit.initData is DivisionModelInitData)
            {
                var list = ((DivisionModelInitData)battleUnit.initData).brigades;
                for (int j = list.Count - 1; j >= 0; j--)
                {
                    brigadeUnits.Add(new BattleUnit(list[j], battleUnit));
                }
            }
            else if (battleUnit.initData is ScoutModelInitData)
            {
                scouts.Add((ScoutModelInitData)battleUnit.initData);
            }
        }

        for (int i = scouts.Count - 1; i >= 0; i--)
        {
            var scout = scouts[i];
            bool isOwnerFound = false;
            // The search stops at the first match found from the end of the list.
            for (int j = brigadeUnits.Count - 1; j >= 0; j--)
            {
                var brigade = brigadeUnits[j];
                if (brigade.initData.ID == scout.ownerUnitID)
                {
                    ((BrigadeModelInitData)brigade.initData).AttachScout(scout);
                    isOwnerFound = true;
                    break;
                }
            }

            if (!isOwnerFound)
                throw new System.Exception("Can't find scout owner ID=" + scout.ownerUnitID);
        }

        return brigadeUnits;
    }

    /// <summary>
    /// Returns a copy built by the Data copy constructor, so changes to the result do not alter the
    /// stored unit list.
    /// </summary>
    public BattleController.Data GetData()
    {
        return new Data(data);
    }

    /// <summary>
    /// Serializable battle state. The binary layout is a ushort format number, an int record count,
    /// each record, then the actions.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Written first; the reading constructor accepts only 5 and throws
        /// Save.NotSupportedVersion for any other value.
        /// </summary>
        private const ushort VERSION = 5;
        public List<BattleUnit> units;

        public Save.Actions actions;

        public Data()
        {
            units = new List<BattleUnit>(30);

            actions = new Save.Actions();
        }

        /// <summary>
        /// Copies each record through BattleUnit's copy constructor, and copies actions through
        /// Save.Actions' own constructor.
        /// </summary>
        public Data(Data cloneObject)
        {
            int count = cloneObject.units.Count;
            units = new List<BattleUnit>(count);
            for (int i = 0; i < count; i++)
            {
                units.Add(new BattleUnit(cloneObject.units[i]));
            }

            actions = new Save.Actions(cloneObject.actions);
        }

        public Data(BinaryReader r)
        {
            ushort v = r.ReadUInt16();
            switch (v)
            {
                case 5:
                    {
                        LoadCurrent(r);
                        break;
                    }
                default:
                    throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
            }
        }

        /// <summary>
        /// Reads fields in the same order that Write emits them; the count sizes the list exactly.
        /// </summary>
        void LoadCurrent(BinaryReader r)
        {
            int count = r.ReadInt32();
            units = new List<BattleUnit>(count);
            for (int i = 0; i < count; i++)
            {
                units.Add(new BattleUnit(r));
            }

            actions = new Save.Actions(r);
        }

        public void Write(BinaryWriter w)
        {
            w.Write(VERSION);

            int count = units.Count;

            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                units[i].Write(w);
            }

            actions.Write(w);
        }
    }
}
