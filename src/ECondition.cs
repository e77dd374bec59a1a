/// <summary>
/// Comparison operators a condition can use, numbered 0 to 5 in order.
/// </summary>
public enum ECondition
{
    MoreOrEquals,
    LessOrEquals,
    More,
    Less,
    Equals,
    NotEqual,
}
