/*
 * Describes a preset corps as an asset: a general brigade, loose brigades and divisions. The side
 * and string ID come from the general. Membership and division lookups search by brigade string
 * ID.
 */
using System.Linq;

using UnityEngine;

[CreateAssetMenu(fileName = "Corps", menuName = "Asset/Predefined/Corps")]
public class PredefinedCorps : ScriptableObject {
    public BrigadeTemplate general;
    public BrigadeTemplate[] units;
    public DivisionTemplate[] divisions;

    public ESide Side { get { return general.entity.properties.side; } }
    public string StrID { get { return general.StrId; } }

    public bool Contains(string strId) {
        if (general.StrId == strId) {
            return true;
        }

        // Scans the general, then the brigades, then the divisions, stopping at the first match.
        // The order does not change the true or false result.
        for (int i = units.Length -1; i >= 0; i--) {
            if (units[i].Contains(strId)) {
                return true;
            }
        }

        for (int i = divisions.Length - 1; i >= 0; i--) {
            if (divisions[i].Contains(strId)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans from the end, so if an ID sits in several divisions the last listed one is returned.
    /// Returns null if only the general or a loose brigade holds the ID.
    /// </summary>
    public DivisionTemplate GetUnitDivision(string strId) {
        for (int i = divisions.Length - 1; i >= 0; i--) {
            if (divisions[i].Contains(strId)) {
                return divisions[i];
            }
        }

        return null;
    }
}
