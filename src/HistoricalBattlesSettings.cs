/*
 * Asset listing historical battle entries, loaded from Resources at "Settings/HistoricalBattles"
 * and searched by name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HistoricalBattles", menuName = "Asset/Settings/Historical Battles")]
public class HistoricalBattlesSettings : ScriptableObject
{
    public HistoricalBattleSettings[] scenes;

    /// <summary>
    /// Scans backward, so with duplicate names the last entry wins. Returns null when no name
    /// matches.
    /// </summary>
    public HistoricalBattleSettings GetBattleWithName(string battleName)
    {
        int max = scenes.Length - 1;
        for (int i = max; i >= 0; i--)
        {
            if (scenes[i].name == battleName)
            {
                return scenes[i];
            }
        }
        return null;
    }

    public static HistoricalBattlesSettings Load()
    {
        HistoricalBattlesSettings settings = Resources.Load<HistoricalBattlesSettings>("Settings/HistoricalBattles");
        return settings;
    }
}
