/*
 * Asset listing custom battle entries, loaded from Resources at "Settings/OwnBattles" and searched
 * by name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OwnBattles", menuName = "Asset/Settings/Own Battles")]
public class OwnBattlesSettings : ScriptableObject {
    public OwnBattleSettings[] scenes;

    /// <summary>
    /// Scans backward, so the last duplicate name wins. Returns null when none match.
    /// </summary>
    public OwnBattleSettings GetBattleWithName(string battleName)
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

    public static OwnBattlesSettings Load()
    {
        OwnBattlesSettings settings = Resources.Load<OwnBattlesSettings>("Settings/OwnBattles");
        return settings;
    }
}
