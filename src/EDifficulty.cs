using System;

/// <summary>
/// Powers of two so rewards and spawn points can hold a mask of difficulties. The no-adaptation
/// choices of the campaign are the same values as NoAdaptation (played as Easy) and Ultimate
/// (played as Hard).
/// </summary>
[Flags]
public enum EDifficulty
{
    Easy = 1,
    Normal = 2,
    Hard = 4,
    Ultimate = 8,
    NoAdaptation = 16,
    EasyNoAdaptation = NoAdaptation,
    HardNoAdaptation = Ultimate,
}
