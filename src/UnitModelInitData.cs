/*
 * Keeps a unit's state outside a live GOAP.UnitModel, between battles and in saves, and subclasses
 * supply CreateModel to build a model from it. Instances come from a snapshot of a live model, a
 * clone, a new unit of a given side and kind, a UnitTemplate optionally adapted for difficulty, a
 * binary save, or a bare protected constructor. UpdateSkills rebuilds skillData from the corps
 * general, reputation and command. ResetBattleData then reads skillData to set ammunition, and
 * ActualData merges currentData with it on every read. Write and LoadCurrent mirror each other
 * field for field under VERSION.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public abstract class UnitModelInitData : IUnitDataProvider
{
    /// <summary>
    /// Write emits this first, and the BinaryReader constructor accepts only this number. Any
    /// change to the Write/LoadCurrent layout therefore needs a new value and a matching case.
    /// </summary>
    const ushort VERSION = 3;

    public Vector3 position;
    public float rotation;
    public float hp;
    public float maxHP;
    /// <summary>
    /// These counts come from entity.viewDependency evaluated at hp, rounded to whole numbers.
    /// CalcSize sizes the formation from aliveDots.
    /// </summary>
    public int aliveDots;
    public int maxDots;
    public ESide side;
    public EUnitKind kind;
    public bool canCreateScout;
    public string strID;
    public uint id;
    public int level;
    public float condition;
    public float morale;
    public BaseUnitData startData;
    public BaseUnitData currentData;
    /// <summary>
    /// This is neither saved nor copied by the clone constructor, so every instance starts with an
    /// empty SkillData until UpdateSkills runs.
    /// </summary>
    public SkillData skillData = new SkillData();
    public float ammunitionTotalCost;
    public float ammunitionCurrentCost;
    /// <summary>
    /// This is the cost of one shot, the total over weaponTemplate.ammunition: ammoCost 120 with 40
    /// rounds gives 3.
    /// </summary>
    public float ammunitionFireCost;
    public WeaponTemplate weaponTemplate;
    public bool isNameAutomatic;
    public string name;
    public Entity entity;
    public float commandRadius;    
    public float priority;    
    public float totalInflictedDamage;    
    public float heavyDamage;
    public float lightDamage;
    public DateTime createDate;

    public abstract GOAP.UnitModel CreateModel();
    public abstract UnitModelInitData CloneUnit();
    //=============================================================
    /// constructors
    protected UnitModelInitData(GOAP.UnitModel unitModel)
    {
        position = unitModel.Position;
        rotation = unitModel.rotation;
        hp = unitModel.HP;
        maxHP = unitModel.MaxHP;
        aliveDots = unitModel.aliveDots;
        maxDots = unitModel.maxDots;
        side = unitModel.side;
        kind = unitModel.kind;
        canCreateScout = unitModel.canCreateScout;
        strID = unitModel.strID;
        id = unitModel.id;
        level = unitModel.level;
        condition = unitModel.condition;
        morale = unitModel.morale;
        startData = unitModel.startData;
        currentData = unitModel.currentData;
        ammunitionTotalCost = unitModel.ammunitionTotalCost;
        ammunitionCurrentCost = unitModel.ammunitionCurrentCost;
        ammunitionFireCost = unitModel.ammunitionFireCost;
        weaponTemplate = unitModel.weapon;
        isNameAutomatic = unitModel.isNameAutomatic;
        name = unitModel.name;
        entity = unitModel.entity;
        commandRadius = unitModel.commandRadius;
        priority = unitModel.Priority;
        totalInflictedDamage = unitModel.totalInflictedDamage;
        heavyDamage = unitModel.heavyDamage;
        lightDamage = unitModel.lightDamage;
        createDate = CampaignController.instance.RandomDateBeforeStage;
    }

    /// <summary>
    /// Copies every field including id and createDate, so both the clone and its source match
    /// Contains(uint) for that id.
    /// </summary>
    protected UnitModelInitData(UnitModelInitData cloneObject)
    {
        position = cloneObject.position;
        rotation = cloneObject.rotation;
        hp = cloneObject.hp;
        maxHP = cloneObject.maxHP;
        aliveDots = cloneObject.aliveDots;
        maxDots = cloneObject.maxDots;
        side = cloneObject.side;
        kind = cloneObject.kind;
        canCreateScout = cloneObject.canCreateScout;
        strID = cloneObject.strID;
        level = cloneObject.level;
        condition = cloneObject.condition;
        morale = cloneObject.morale;
        startData = cloneObject.startData;
        currentData = cloneObject.currentData;
        ammunitionTotalCost = cloneObject.ammunitionTotalCost;
        ammunitionCurrentCost = cloneObject.ammunitionCurrentCost;
        ammunitionFireCost = cloneObject.ammunitionFireCost;
        weaponTemplate = cloneObject.weaponTemplate;
        isNameAutomatic = cloneObject.isNameAutomatic;
        name = cloneObject.name;
        id = cloneObject.id;
        entity = cloneObject.entity;
        commandRadius = cloneObject.commandRadius;
        priority = cloneObject.priority;
        totalInflictedDamage = cloneObject.totalInflictedDamage;
        heavyDamage = cloneObject.heavyDamage;
        lightDamage = cloneObject.lightDamage;
        createDate = cloneObject.createDate;
    }

    /// <summary>
    /// Sets only isNameAutomatic and createDate; all other fields stay at their defaults for the
    /// subclass to set.
    /// </summary>
    protected UnitModelInitData()
    {
        isNameAutomatic = false;
        createDate = CampaignController.instance.RandomDateBeforeStage;
    }

    /// <summary>
    /// Builds a new unit with recruit attributes. The entity is loaded by the side and kind enum
    /// names joined with no separator, and the first available weapon is taken.
    /// </summary>
    protected UnitModelInitData(ESide side, EUnitKind kind)
    {
        entity = Entity.Load(side.ToString() + kind.ToString());
        weaponTemplate = entity.availableWeapons[0];
        maxHP = hp = entity.createSettings.hp.def;
        maxDots = aliveDots = Mathf.RoundToInt(entity.viewDependency.Evaluate(hp));
        this.side = side;
        this.kind = kind;
        canCreateScout = kind == EUnitKind.Infantry;
        strID = string.Empty;
        id = IDManager.instance.ReserveID();
        condition = 1f;
        morale = 1f;
        startData = currentData = PlayerController.instance.RecruitsData;
        ammunitionCurrentCost = ammunitionTotalCost = weaponTemplate.ammoCost;
        ammunitionFireCost = ammunitionTotalCost / weaponTemplate.ammunition;
        isNameAutomatic = true;
        name = string.Empty;
        priority = 50;
        // The unit is dated at the previous stage, with the index clamped at 0. Index 3 uses stage
        // 2, and indexes 0 and 1 both use stage 0.
        createDate = CampaignController.instance.Stages[Mathf.Max(0, CampaignController.instance.CurrentStageIndex - 1)].date.GetDateTime;
    }

    /// <summary>
    /// Builds a unit from a UnitTemplate, adapting it only when BattleLogic has a
    /// difficultyAdaptation. When it does, every unit's size passes through AdaptHistoricalSize.
    /// Units whose template side differs from the player side also take AI size, attributes and
    /// weapon from the adaptation.
    /// </summary>
    protected UnitModelInitData(UnitTemplate template)
    {
        //adapt for ai and player
        bool    isAIWithAdapt = template.entity.properties.side != RuntimeVars.playerSide
                && BattleLogic.instance != null && BattleLogic.instance.difficultyAdaptation != null;
        hp = template.HP;
        if (BattleLogic.instance != null && BattleLogic.instance.difficultyAdaptation != null) {
            hp = BattleLogic.instance.difficultyAdaptation.AdaptHistoricalSize(template);
        }
        if (isAIWithAdapt) {
            if (RuntimeVars.difficultyLevel == EDifficulty.NoAdaptation) {
                // This flag is set on the shared adaptation object, and nothing here clears it
                // again.
                BattleLogic.instance.difficultyAdaptation.applyOnlyDifficulty = true;
            }
            hp = BattleLogic.instance.difficultyAdaptation.GetAISize(template, hp);
        }
        // maxHP equals the adapted size, so the unit starts at full strength after adaptation.
        maxHP = hp;
        maxDots = aliveDots = Mathf.RoundToInt(template.entity.viewDependency.Evaluate(hp));
        side = template.entity.properties.side;
        kind = template.entity.properties.kind;
        canCreateScout = template.CanCreateScout;
        strID = template.StrId;
        // The id is reserved against strID here, unlike the plain ReserveID() call used for new
        // units.
        id = IDManager.instance.ReserveID(strID);
        condition = 1f;
        morale = 1f;
        // Player units, and any unit built without an adaptation, take attributes straight from
        // the template.
        startData = currentData =   isAIWithAdapt == false ?
                                    new BaseUnitData(template) :
                                    BattleLogic.instance.difficultyAdaptation.GetAIAttributes(template);
        weaponTemplate =    isAIWithAdapt == false ?
                            template.weapon :
                            BattleLogic.instance.difficultyAdaptation.GetWeapon(template);
        isNameAutomatic = template.IsNameAutomatic;
        name = template.UnitName;
        entity = template.entity;
        commandRadius = template.CommandRadius;
        priority = template.Priority;
        ammunitionTotalCost = weaponTemplate.ammoCost;
        ammunitionFireCost = ammunitionTotalCost / weaponTemplate.ammunition;
        ammunitionCurrentCost = ammunitionTotalCost;
        totalInflictedDamage = 0f;
        heavyDamage = 0f;
        lightDamage = 0f;
        
        createDate = CampaignController.instance.RandomDateBeforeStage;
    }
    //==================================================
    ///Save
    public UnitModelInitData(BinaryReader r)
    {
        var version = r.ReadUInt16();
        switch(version)
        {
            case 3: LoadCurrent(r); break;
            default: throw new Save.NotSupportedVersion("Not supported " + this.GetType() + " version " + version);
        }
    }
    //=================================================
    //public
    /// <summary>
    /// Рассчитывает скилы юнита. если general == null генерал
    /// ищется от корпуса юнита при битве генерал юнит при обычной 
    /// миссии генерал - игрок
    /// </summary>
    public virtual void UpdateSkills(IGeneralDataProvider general = null)
    {
        skillData.Clear();
        if (general == null) {
            var corps = ArmyOrderController.instance.GetUnitCorps(side, id);
            if (corps != null) {
                // In battle, a live GOAP unit with the corps id wins, and if that unit exists but
                // is dead there is no general. Only when no GOAP unit exists does the
                // BattleController unit's initData serve. Multi-day play uses MultiDayController,
                // and outside both the player's brigade is used.
                if (BattleController.instance != null) {
                    var unit = GOAP.UnitManager.instance.GetUnit(corps.id);
                    if (unit != null) { 
                        // Each cast throws InvalidCastException if the found object is not an
                        // IGeneralDataProvider. A null brigade simply casts to null.
                        if (unit.IsAlive) general = (IGeneralDataProvider)unit;
                    } else {
                        var battleUnit = BattleController.instance.GetUnit(corps.id);
                        if (battleUnit != null && battleUnit.isAlive) general = (IGeneralDataProvider)battleUnit.initData;
                    }
                } else if(MultiDayController.instance != null) {
                    var battleUnit = MultiDayController.instance.GetUnit(corps.id);
                    if (battleUnit.isAlive) {
                        general = (IGeneralDataProvider)battleUnit.initData;
                    }
                } else {
                    general = (IGeneralDataProvider)PlayerController.instance.GetBrigade(corps.id);
                }
            }
        }
        if (general != null) {
            // Runs only when a general was found; otherwise corps bonuses stay cleared.
            UnitUtil.ApplyCorpsSkillsTo(general, this);
        }
        if (side == RuntimeVars.playerSide) {
            //it means you do not have commanded on battle selectlist and must not get ui bonus
            var officer = Officer;
            // Officer is null in this class, so unless a subclass overrides it, every player-side
            // unit gets this bonus of EfficiencyClamped times
            // entity.officerDamagedEfficiencyBonus.
            if(officer == null || officer.dead || officer.wounded) {
                skillData.bonusData.efficiency += currentData.EfficiencyClamped * entity.officerDamagedEfficiencyBonus;
            }

            // Reputation morale and the command check apply only outside historical battles.
            if (RuntimeVars.startMode != EStartMode.HistoricalBattle) {
                skillData.bonusData.morale += Config.gameSettings.moraleFromReputation.
                    Evaluate(PlayerController.instance.Reputation);

                // The curve is read at hp over entity.createSettings.hp.max, so a unit at 600 of a
                // 1200 maximum is evaluated at 0.5.
                var commandRequirement = entity.officerCommandRequirements.Evaluate(hp / entity.createSettings.hp.max);
                var playerCommand = Command;
                if (playerCommand < commandRequirement) {
                    // Scales by the shortfall ratio, starting from 1 after Clear. A requirement of
                    // 0.8 with Command 0.6 gives 0.75, and Command 0 gives 0.
                    skillData.officerEfficiency *= playerCommand / commandRequirement;
                }
            }
        }
    }

    /// <summary>
    /// Makes currentData the start baseline and current hp the maximum, so HP over MaxHP reads 1 at
    /// the start. It reads skillData.ammunitionTotalCost, so UpdateSkills must run first for skill
    /// ammo to count.
    /// </summary>
    public virtual void ResetBattleData()
    {
        startData = currentData;
        ammunitionTotalCost = weaponTemplate.ammoCost;
        // Fire cost comes from the base cost before any bonus, so logistics and skills add shots
        // rather than raising the cost per shot. Example: ammoCost 100 with 50 rounds gives 2 per
        // shot; LogisticsBonus 20 makes 120, a skill bonus of 10 makes 130, and that is 65 shots.
        ammunitionFireCost = ammunitionTotalCost / weaponTemplate.ammunition;
        ammunitionTotalCost *= 1f + PlayerController.instance.Commander.LogisticsBonus / 100f;
        ammunitionTotalCost += skillData.ammunitionTotalCost;
        ammunitionCurrentCost = ammunitionTotalCost;
        maxHP = hp;
    }

    public virtual bool Contains(string strID)
    {
        return this.strID == strID;
    }

    public virtual bool Contains(uint unitID)
    {
        return this.id == unitID;
    }

    public virtual void AddContainsId(List<uint> ids)
    {
        // Appends only this unit's own id, without clearing the list or checking for duplicates.
        ids.Add(id);
    }

    public virtual bool CanSpawnInMission
    {
        get
        {
            // A unit with zero or negative hp is not spawned.
            return hp > 0f;
        }
    }

    public virtual void FinishDayActions()
    {

    }
    //============================================
    /// IReadOnlyUnitProperties
    public uint ID
    {
        get
        {
            return id;
        }
    }
    public string StrId
    {
        get
        {
            return strID;
        }
    }
    public virtual int Stars
    {
        get
        {
            return UnitStatSettings.GetStars(level);
        }
    }
    public EUnitKind Kind
    {
        get
        {
            return kind;
        }
    }
    public ESide Side
    {
        get
        {
            return side;
        }
    }
    public virtual GOAP.UnitOfficer Officer
    {
        get
        {
            // Always null in this class, and UpdateSkills treats null as a missing officer.
            return null;
        }
    }
    public WeaponTemplate Weapon
    {
        get
        {
            return weaponTemplate;
        }
    }
    public int WeaponCount
    {
        get
        {
            return weaponTemplate.CountForHP(hp);
        }
    }
    public int IntHP
    {
        get
        {
            // Rounds up, so any positive fraction shows at least 1: 12.1 becomes 13.
            return Mathf.CeilToInt(hp);
        }
    }
    public float HP
    {
        get
        {
            return hp;
        }
    }
    public float MaxHP
    {
        get
        {
            return maxHP;
        }
    }
    public BaseUnitData StartData
    {
        get
        {
            return startData;
        }
    }
    public BaseUnitData CurrentData
    {
        get
        {
            return currentData;
        }
    }
    public BaseUnitData ActualData
    {
        get
        {
            // ClampMax runs after each step, so the skill sum and the officer multiplier each
            // start from a clamped value, and the result is clamped once more.
            var result = currentData;
            result.ClampMax();
            result += skillData;
            result.ClampMax();
            result.efficiency *= skillData.officerEfficiency;
            result.ClampMax();
            return result;
        }
    }
    public SkillData SkillData
    {
        get
        {
            return skillData;
        }
    }
    public abstract float Command { get; }
    public abstract float MaxCommand { get; }
    public Entity Entity
    {
        get
        {
            return entity;
        }
    }
    public abstract EUnitType Type { get; }
    public CorpsController Corps
    {
        get
        {
            // Looked up in ArmyOrderController on each read rather than stored.
            return ArmyOrderController.instance.GetUnitCorps(side, id);
        }
    }

    public DivisionController Division
    {
        get
        {
            return ArmyOrderController.instance.GetUnitDivision(side, id);
        }
    }
    public float Condition
    {
        get
        {
            return condition; 
        }
    }
    public float Morale
    {
        get
        {
            return morale;
        }
    }
    public virtual GOAP.GeneralModel NearGeneral
    {
        get
        {
            return null;
        }
    }
    public float TerrainCover
    {
        get
        {
            return 0f;
        }
    }
    public float Cover
    {
        get
        {
            return 0f;
        }
    }
    public string Name
    {
        get
        {
            return name;
        }
    }
    public float TotalInflictedDamage
    {
        get { return totalInflictedDamage; }
    }
    public float ReloadTime
    {
        get
        {
            // Adds the skill offset to the base reload, then scales by a curve of the actual
            // firearms value. A base of 20 with a skill offset of −2 and a curve value of 0.9
            // gives 16.2.
            return (weaponTemplate.baseReload + skillData.baseReload)
                    * MonoBehaviourSingleton<UnitPreference>.instance.
                    firearmsReloadDependency.Evaluate(ActualData.firearms);
        }
    }
    public float ReloadDuration
    {
        get
        {
            // Uses the same formula as ReloadTime.
            return (weaponTemplate.baseReload + skillData.baseReload)
                    * MonoBehaviourSingleton<UnitPreference>.instance.
                    firearmsReloadDependency.Evaluate(ActualData.firearms);
        }
    }
    public float AmmunitionCurrentCost
    {
        get
        {
            return ammunitionCurrentCost;
        }
    }
    public float AmmunitionTotalCost
    {
        get
        {
            return ammunitionTotalCost;
        }
    }
    public ETerrain TerrainID
    {
        get
        {
            return ETerrain.MaxSize;
        }
    }
    /// <summary>
    /// Захвачен ли юнит.
    /// </summary>
    public bool IsCaptured
    {
        get
        {
            // A unit counts as captured when its current side differs from the side in its
            // entity's properties. GetIfAvailable hides such units.
            return side != entity.properties.side;
        }
    }
    public int Level
    {
        get { return level; }
    }
    public float CommandRadius
    {
        get { return commandRadius; }
    }

    public virtual int SpawnSlotsCount
    {
        get
        {
            return 1;
        }
    }
    public virtual Entity.Sprites Sprites
    {
        get
        {
            return entity.sprites;
        }
    }
    public virtual Vector2 CalcSize(EFormation formation)
    {
        // Size follows the surviving dots, not maxDots.
        return entity.GetSize(formation, aliveDots);
    }
    public virtual Vector2 PositionV2
    {
        get
        {
            // Drops the height, mapping x and z onto the ground plane.
            return new Vector2(position.x, position.z);
        }
    }
    public virtual Vector3 Position
    {
        get
        {
            return position;
        }
    }
    public virtual bool DisplayInUnitsList
    {
        get
        {
            return true;
        }
    }
    //==========================================
    public virtual void Write(BinaryWriter w)
    {
        w.Write(VERSION);
        w.Write(position);
        w.Write(rotation);
        w.Write(hp);
        w.Write(maxHP);
        w.Write(aliveDots);
        w.Write(maxDots);
        w.Write((int)side);
        w.Write((int)kind);
        w.Write(canCreateScout);
        w.Write(strID);
        w.Write(id);
        w.Write(level);
        w.Write(condition);
        w.Write(morale);
        startData.Write(w);
        currentData.Write(w);
        w.Write(ammunitionTotalCost);
        w.Write(ammunitionCurrentCost);
        w.Write(ammunitionFireCost);
        w.Write(weaponTemplate.assetPath);
        w.Write(isNameAutomatic);
        w.Write(name);
        w.Write(entity.name);
        w.Write(commandRadius);
        w.Write(priority);
        w.Write(totalInflictedDamage);
        w.Write(heavyDamage);
        w.Write(lightDamage);
        w.Write(createDate.Ticks);
    }

    void LoadCurrent(BinaryReader r)
    {
        position = r.ReadVector3();
        rotation = r.ReadSingle();
        hp = r.ReadSingle();
        maxHP = r.ReadSingle();
        aliveDots = r.ReadInt32();
        maxDots = r.ReadInt32();
        side = (ESide)r.ReadInt32();
        kind = (EUnitKind)r.ReadInt32();
        canCreateScout = r.ReadBoolean();
        strID = r.ReadString();
        id = r.ReadUInt32();
        level = r.ReadInt32();
        condition = r.ReadSingle();
        morale = r.ReadSingle();
        startData = new BaseUnitData(r);
        currentData = new BaseUnitData(r);
        ammunitionTotalCost = r.ReadSingle();
        ammunitionCurrentCost = r.ReadSingle();
        ammunitionFireCost = r.ReadSingle();
        // Resources.Load returns null when no asset exists at the stored path.
        weaponTemplate = Resources.Load<WeaponTemplate>(r.ReadString());
        isNameAutomatic = r.ReadBoolean();
        name = r.ReadString();
        entity = Entity.Load(r.ReadString());
        commandRadius = r.ReadSingle();
        priority = r.ReadSingle();
        totalInflictedDamage = r.ReadSingle();
        heavyDamage = r.ReadSingle();
        lightDamage = r.ReadSingle();
        createDate = new DateTime(r.ReadInt64());
    }
    //=======================================================
    //utils
    /// <summary>
    /// Получение юнита только если он находится в корпусе игрока.
    /// </summary>
    public static UnitModelInitData GetIfAvailable(uint id)
    {
        //враг захватыл юнита
        if (BattleController.instance != null) {
            // In battle and multi-day play, a missing, dead or captured unit yields null. Outside
            // both, the player's brigade is returned without those checks.
            var unit = BattleController.instance.GetUnit(id);
            if (unit == null || unit.isAlive == false) return null;
            var result = unit.initData;
            if (result.IsCaptured) {
                return null;
            }
            return result;//в корпусе нас...
        } else if (MultiDayController.instance != null) {
            var unit = MultiDayController.instance.GetUnit(id);
            if (unit == null || unit.isAlive == false) return null;
            var result = unit.initData;
            if (result.IsCaptured) {
                return null;
            }
            return result;//в корпусе нас...
        } else {
            return PlayerController.instance.GetBrigade(id);
        }
    }
};

/// <summary>
/// Adds list helpers for units: an in-place sort by kind over an inclusive index range, and a
/// lookup by id.
/// </summary>
public static class UnitModelInitDataUtils
{
    public static void SortByKind(this List<UnitModelInitData> list)
    {
        // Sorts the whole list; on an empty list finishIndex is −1 and the loop never runs.
        SortByKind(list, 0, list.Count - 1);
    }

    public static void SortByKind(this List<UnitModelInitData> list, int startIndex)
    {
        SortByKind(list, startIndex, list.Count - 1);
    }

    public static void SortByKind(this List<UnitModelInitData> list, int startIndex, int finishIndex)
    {
        // An exchange sort, ascending by Kind enum value, O(n²), with finishIndex inclusive. It is
        // not stable: with A's kind below B's, the order B1, B2, A ends as A, B2, B1.
        for (int a= startIndex; a <= finishIndex; a++) {
            for (int b = a +1; b <= finishIndex; b++) {
                if (list[a].Kind > list[b].Kind) {
                    //swap
                    UnitModelInitData temp = list[a];
                    list[a] = list[b];
                    list[b] = temp;
                }
            }
        }
    }

    public static bool Contains(this List<UnitModelInitData> list, uint id)
    {
        // Scans from the end and stops at the first unit whose Contains(uint) matches; an empty
        // list returns false.
        for (int a = list.Count - 1; a >= 0; a--) {
            if (list[a].Contains(id)) {
                return true;
            }
        }
        return false;
    }
}
