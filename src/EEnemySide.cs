/// <summary>
/// A row of UnitModel.damagePerAttackSide: Melee is the side a unit faces the enemy with.
/// </summary>
public enum EEnemySide
{
    Melee = (int)EAttackSide.AttackedInFront,
}
