/*
 * Holds localized strings as arrays of groups, each with parallel key and value arrays, on a
 * component inside a prefab loaded from Resources. Languages.Load must run before any lookup,
 * because the lookups read the loaded component directly.
 */
using UnityEngine;

public class Language : MonoBehaviour
{
    [System.Serializable]
    public class LocalizationGroup
    {
        /// <summary>
        /// Keys[i] pairs with Values[i], so both arrays must stay the same length and order.
        /// </summary>
        public string[] Keys;
        public string[] Values;

        /// <summary>
        /// Linear search that returns the first match, so with duplicate keys the earlier entry
        /// wins.
        /// </summary>
        int getKeyIndex(string key)
        {
            for (var i = 0; i < Keys.Length; i++)
            {
                if (Keys[i] == key)
                {
                    return i;
                }
            }
            return -1; // key not found 
        }

        /// <summary>
        /// A missing key returns the key itself, so unlocalized text shows its lookup name instead
        /// of failing.
        /// </summary>
        public string GetValue(string key)
        {
            var index = getKeyIndex(key);
            if (index == -1)
            {
                return key;
            }
            return Values[index];
        }

        public bool HasValue(string key)
        {
            var index = getKeyIndex(key);
            return index >= 0;
        }
    }

    public LocalizationGroup[] Groups;
}

public static class Languages
{
    private static Language currentLanguage;

    public static void Load(string language)
    {
        Debug.Log("Loading language <color=yellow>" + language + "</color>");
        // Looks for a prefab at Localization/<language>. If it is missing, the code falls back to
        // English and throws only if English is missing too.
        var assets = Resources.Load<GameObject>("Localization/" + language);
        if (assets == null)
        {
            Debug.Log("Language <color=yellow>" + language + "</color> not found, switching to <color=yellow>English</color>");
            assets = Resources.Load<GameObject>("Localization/English"); // load english for not finished languages
        }
        if (assets == null)
        {
            throw new System.Exception("Language not found");    
        }
        currentLanguage = assets.GetComponent<Language>();
    }

    /// <summary>
    /// ELangFile is cast to an index into Groups, so the order of Groups must match the enum's
    /// numeric values.
    /// </summary>
    public static bool HasValue(ELangFile file, string nodeName )
    {
        return currentLanguage.Groups[(int)file].HasValue(nodeName);
    }

    public static string GetValue(ELangFile file, string nodeName )
    {
        return currentLanguage.Groups[(int)file].GetValue(nodeName);
    }
}
