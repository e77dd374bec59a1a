/*
 * A battle-level record that pairs a unit's init data with alive, retreat and spawn flags. It can
 * be created from saved bytes, a live field unit, bare init data, another record, or a brigade
 * taken from a division record or a live division. Records made from live units start spawned in
 * both day and battle, while bare init data starts alive and unspawned.
 */
using System.IO;

public class BattleUnit
{
    private const ushort VERSION = 3;

    public UnitModelInitData initData;
    public bool isAlive;
    public bool isRetreat;
    public bool isSpawnedInDay;
    public bool isSpawnedInBattle;

    public BattleUnit(BinaryReader r)
    {
        ushort v = r.ReadUInt16();
        switch (v)
        {
            case 3: 
                {
                    LoadCurrent(r);
                    break;
                }
            default:
                throw new Save.NotSupportedVersion("Not supported " + GetType() + " version " + v);
        }
    }

    public BattleUnit(GOAP.UnitModel unit)
    {
        initData = unit.CreateInitData();
        // A unit in the Shutter state counts as not alive even when IsAlive is true.
        isAlive = unit.IsAlive && !unit.State(EUnitState.Shutter);
        isRetreat = unit.isMovedToRetreatArea;
        isSpawnedInDay = true;
        isSpawnedInBattle = true;
    }

    public BattleUnit(UnitModelInitData initData)
    {
        this.initData = initData;
        this.isAlive = true;
        this.isRetreat = false;
        this.isSpawnedInDay = false;
        this.isSpawnedInBattle = false;
    }

    public BattleUnit(BattleUnit cloneObject)
    {
        this.initData = cloneObject.initData.CloneUnit();
        this.isAlive = cloneObject.isAlive;
        this.isRetreat = cloneObject.isRetreat;
        this.isSpawnedInDay = cloneObject.isSpawnedInDay;
        this.isSpawnedInBattle = cloneObject.isSpawnedInBattle;
    }

    /// <summary>
    /// The brigade data is stored as given, and every flag is copied from the division record.
    /// </summary>
    public BattleUnit(BrigadeModelInitData brigade, BattleUnit division)
    {
        this.initData = brigade;
        this.isAlive = division.isAlive;
        this.isRetreat = division.isRetreat;
        this.isSpawnedInDay = division.isSpawnedInDay;
        this.isSpawnedInBattle = division.isSpawnedInBattle;
    }

    public BattleUnit(BrigadeModelInitData brigade, GOAP.DivisionModel division)
    {
        this.initData = brigade;
        this.isAlive = division.IsAlive && !division.State(EUnitState.Shutter);
        this.isRetreat = division.isMovedToRetreatArea;
        this.isSpawnedInDay = true;
        this.isSpawnedInBattle = true;
    }

    /// <summary>
    /// The field order here must match LoadCurrent, and the leading 3 is the only value the reading
    /// constructor accepts.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        w.Write(VERSION);
        w.Write(initData);
        w.Write(isAlive);
        w.Write(isRetreat);
        w.Write(isSpawnedInDay);
        w.Write(isSpawnedInBattle);
    }

    void LoadCurrent(BinaryReader r)
    {
        initData = r.ReadUnitModelInitData();
        isAlive = r.ReadBoolean();
        isRetreat = r.ReadBoolean();
        isSpawnedInDay = r.ReadBoolean();
        isSpawnedInBattle = r.ReadBoolean();
    }
}
