/// <summary>
/// Line is 0, the formation a unit starts in. Default asks for no particular formation. Captured
/// units march in Convoy, which is the road column.
/// </summary>
public enum EFormation
{
    Line = 0,
    RoadColumn = 1,
    Default = 2,
    Convoy = RoadColumn,
}
