/// <summary>
/// Five start modes numbered 0 to 4; DebugStart is 0 and so the default.
/// </summary>
public enum EStartMode {
    DebugStart = 0,
    CampaignBattle = 1,
    HistoricalBattle = 2,
    OwnBattle = 3,
    SavedBattle = 4,
}
