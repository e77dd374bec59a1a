/// <summary>
/// South and North are the armies and index per-side arrays from 0; Neutral comes right after
/// them, so NumSides (the army count) and Middle name the same value. Any matches every side and
/// MaxSize means no side.
/// </summary>
public enum ESide
{
    South = 0,
    North = 1,
    Neutral = 2,
    Any = 3,
    MaxSize = 4,
    NumSides = Neutral,
    Middle = Neutral,
}
