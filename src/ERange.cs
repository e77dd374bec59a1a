/// <summary>
/// Bit flags: the areas of one unit that a neighbour is in.
/// </summary>
[System.Flags]
public enum ERange
{
    None = 0,
    InMeleeAttackArea = 1 << 0,
    InRangeAttackArea = 1 << 1,
    InRangeAttackSector = 1 << 2,
    InBlocksAttackSector = 1 << 3,
    InChargeArea = 1 << 4,
    InThreatArea = 1 << 5,
    InFallbackArea = 1 << 6,
    InResponseArea = 1 << 7,
    InAttackResponseArea = 1 << 8,
    InAIResponseArea = 1 << 9,
    InSpottingArea = 1 << 10,
    InCommandArea = 1 << 11,
}
