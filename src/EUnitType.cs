/// <summary>
/// Ten unit types numbered 0 to 9, with MaxSize 10 giving their count.
/// </summary>
public enum EUnitType
{
    Division = 0,
    Scout = 1,
    Ship = 2,
    Supply = 3,
    General = 4,
    Train = 5,
    Cavalry = 6,
    Artillery = 7,
    Infantry = 8,
    Skirmisher = 9,
    MaxSize = 10
}
