/// <summary>
/// Ways a goal gets resolved; None is 0 and the rest are numbered explicitly.
/// </summary>
public enum EGoalResolutionType
{
    None = 0,
    Kill = 1,
    ArmedCapture = 2,
    EmptyCapture = 3,
    Defend = 4,
    Fallback = 5,
}
