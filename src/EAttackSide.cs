/// <summary>
/// Rows of UnitModel.damagePerAttackSide: both flanks first, then front, rear, collateral (row 4)
/// and plain melee.
/// </summary>
public enum EAttackSide
{
    AttackedInFlankLeft = 0,
    AttackedInFlankRight = 1,
    AttackedInFront = 2,
    AttackedInRear = 3,
    AttackedCollateral = 4,
    AttackedMelee = 5,
}
