/// <summary>
/// States of a goal: Failed is 0, then in execution, then done.
/// </summary>
public enum EGoalState
{
    Failed = 0,
    InExecution = 1,
    Done = 2,
}
