/// <summary>
/// Columns of UnitModel.damagePerAttackSide: melee in column 0, the ranged types in 1 to 4.
/// </summary>
public enum EAttackType
{
    Melee = 0,
    SmallArms = 1,
    ArtillerySolidShot = 2,
    ArtilleryShell = 3,
    ArtilleryCanister = 4,
}
