/// <summary>
/// None is -1 so that the results a battle ends with start at 0: per-result arrays (reward
/// settings, result coefficients) are indexed by Victory, Draw and Defeat.
/// </summary>
public enum EBattleResult
{
    None = -1,
    Victory,
    Draw,
    Defeat,
    Any,
}
