/// <summary>
/// Any is -1, so real kinds run from 0 to 5 and can index arrays of length MaxSize.
/// </summary>
public enum EUnitKind
{
    Any = -1,
    Infantry = 0,
    Cavalry = 1,
    Artillery = 2,
    Skirmish = 3,
    General = 4,
    Supply = 5,
    MaxSize = 6,
    /// <summary>
    /// No kind; below Any so it stays out of the array range as well.
    /// </summary>
    None = -2,
}
