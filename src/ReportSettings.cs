/*
 * Chooses a localized report message from one of four collections, keeping entries for the
 * player's side or for Any. Delivery and message reports also filter by type. Each pick uses a
 * System.Random seeded with the campaign RandomSeed plus the last battle timeline times 100,
 * truncated: seed 42 with timeline 0.257 gives 42+25=67. The same seed and timeline therefore
 * return the same report on repeated calls.
 */
using UnityEngine;
using System;
using System.Linq;

[CreateAssetMenu(fileName = "ReportSettings", menuName = "Asset/Settings/ReportSettings")]
public class ReportSettings : ScriptableObject
{
    public enum eReportType { PROGRESS_WIN, PROGRESS_LOST, WEAPON, ARMY, TRAINING, VETERANS }

    [Serializable]
    public class Report
    {
        public ESide side;
        public ReportSettings.eReportType type;
        public I2.Loc.LocalizedString message;
    }

    public Report[] deliveryCollection;
    public Report[] messageCollection;
    public Report[] reinforcementCollection;
    public Report[] largeReinforcementCollection;

    /// <summary>
    /// The filtered list needs at least one entry; otherwise Next(0,0) returns 0 and indexing the
    /// empty list throws.
    /// </summary>
    public Report GetDeliveryReport(eReportType type)
    {
        var list = deliveryCollection.Where(a => a.type == type && (a.side == RuntimeVars.playerSide || a.side == ESide.Any)).ToList();
        var random = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 100));
        return list[random.Next(0, list.Count)];
    }

    public Report GetMessageReport(eReportType type)
    {
        var list = messageCollection.Where(a => a.type == type && (a.side == RuntimeVars.playerSide || a.side == ESide.Any)).ToList();
        var random = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 100));
        var index = random.Next(0, list.Count);
        return list[index];
    }

    /// <summary>
    /// Filters by side only, so eReportType has no effect here.
    /// </summary>
    public Report GetReinforcementReport()
    {
        var list = reinforcementCollection.Where(a => (a.side == RuntimeVars.playerSide || a.side == ESide.Any)).ToList();
        var random = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 100));
        return list[random.Next(0, list.Count)];
    }

    public Report GetLargeReinforcementReport()
    {
        var list = largeReinforcementCollection.Where(a => (a.side == RuntimeVars.playerSide || a.side == ESide.Any)).ToList();
        var random = new System.Random(CampaignController.instance.RandomSeed + (int)(CampaignController.instance.LastBattleTimeline * 100));
        return list[random.Next(0, list.Count)];
    }
}
