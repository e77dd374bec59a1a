/// <summary>
/// Byte-sized terrain kinds; Rubble 13 and DeadForest 14 are numbered above MaxSize 12.
/// </summary>
public enum ETerrain : byte
{
    Grass = 0,
    Wheatfield = 1,
    Scrub = 2,
    Mud = 3,
    Forest = 4,
    Water = 5,
    Road = 6,
    Fortifications = 7,
    DenseForest = 8,
    WaterNoPass = 9,
    Bridge = 10,
    Ford = 11,
    MaxSize = 12,
    Rubble = 13,
    DeadForest = 14,
}
