/*
 * Read-only view of a unit's data, grouped into identity, army membership, type and weapon, HP,
 * base stats, battle state, damage and reload statistics, ammunition and terrain, so that
 * different sources can supply the same unit info through one contract.
 */
using GOAP;
using UnityEngine;


/// <summary>
/// Use to suplly unit info for different sources
/// </summary>
public interface IUnitDataProvider
{
    #region External Data

    string Name { get; }

    int Level { get; }

    uint ID { get; }

    string StrId { get; }

    int Stars { get; }

    EUnitKind Kind { get; }

    #region Army

    ESide Side { get; }

    CorpsController Corps { get; }

    DivisionController Division { get; }

    UnitOfficer Officer { get; }

    #endregion

    #region Info

    EUnitType Type { get; }

    int SpawnSlotsCount { get; }

    WeaponTemplate Weapon { get; }

    int WeaponCount { get; }

    #region HP and Morale

    /// <summary>
    /// HP is exposed both as an integer and as a float; each implementation decides how IntHP
    /// relates to HP.
    /// </summary>
    int IntHP { get; }

    float HP { get; }

    float MaxHP { get; }

    #endregion

    #region Base Stats

    /// <summary>
    /// Three BaseUnitData views, starting, current and actual; this contract leaves their
    /// difference to implementations.
    /// </summary>
    BaseUnitData StartData { get; }

    BaseUnitData CurrentData { get; }

    BaseUnitData ActualData { get; }

    SkillData SkillData { get; }

    #endregion
    #endregion

    #region Battle Parameters

    Entity Entity { get; }

    /// <summary>
    /// Entity.Sprites is a type nested inside Entity.
    /// </summary>
    Entity.Sprites Sprites { get; }

    float Condition { get; }

    float Morale { get; }

    float Command { get; }

    float MaxCommand { get; }

    GeneralModel NearGeneral { get; }

    float TerrainCover { get; }

    float Cover { get; }

    Vector2 PositionV2 { get; }

    Vector3 Position { get; }

    float CommandRadius { get; }

    bool IsCaptured { get; }
    #endregion

    #region Enemies Statistic

    float TotalInflictedDamage { get; }

    float ReloadTime { get; }

    float ReloadDuration { get; }
    #endregion

    #region Ammunition

    float AmmunitionCurrentCost { get; }

    float AmmunitionTotalCost { get; }

    #endregion

    #region Terrain
    ETerrain TerrainID { get; }
    #endregion

    #region Methods: External

    /// <summary>
    /// The only method here; it returns a 2D size for the given formation.
    /// </summary>
    Vector2 CalcSize(EFormation formation);
    #endregion

    #region UI

    /// <summary>
    /// Display or not in the list of units to control
    /// </summary>
    bool DisplayInUnitsList { get; }
    #endregion
    #endregion
}
