/// <summary>
/// What a goal targets: a unit, an objective or a boost point.
/// </summary>
public enum EGoalType
{
    Unit = 0,
    Objective = 1,
    BoostPoint = 2,
}
