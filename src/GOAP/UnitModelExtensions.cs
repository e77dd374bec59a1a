/*
 * Provides linear lookups of units by id in a list, scanning from the end.
 */
using System.Collections.Generic;

namespace GOAP;

public static class UnitModelExtensions {
    /// <summary>
    /// If ids repeat, this returns the last matching index; it returns -1 when there is no match,
    /// including for an empty list.
    /// </summary>
    public static int IndexOf(this List<UnitModel> units, uint id) {
        for (int i = units.Count - 1; i >= 0; i--) {
            if (units[i].id == id) {
                return i;
            }
        }

        return -1;
    }

    public static bool Contains(this List<UnitModel> units, uint id) {
        for (int i = units.Count - 1; i >= 0; i--) {
            if (units[i].id == id) {
                return true;
            }
        }

        return false;
    }
}
