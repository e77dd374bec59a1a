/// <summary>
/// The EUnitKind values (a kind casts straight to its death animation), then the artillery crew.
/// Indexes the kind arrays of DeadSpritesBank.
/// </summary>
public enum EDeathAnimation
{
    Artillery = (int)EUnitKind.Artillery,
    ArtillerCrew = (int)EUnitKind.MaxSize,
    MaxSize,
}
