/// <summary>
/// Movement modes for a unit: default, walk or run, numbered 0 to 2.
/// </summary>
public enum EMovementMode
{
    Default = 0,
    Walk = 1,
    Run = 2,
}
