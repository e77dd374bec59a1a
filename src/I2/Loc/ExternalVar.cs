/*
 * Placeholder tokens in brace-and-bracket form for a value, unit and officer names, rank, hours
 * and minutes.
 */
using UnityEngine;

namespace I2.Loc
{
    public static class ExternalVar {
        public const string Value = "{[VALUE]}";
        public const string UnitName = "{[UNIT_NAME]}";
        public const string OfficerName = "{[OFFICER_NAME]}";
        public const string Rank = "{[RANK]}";
        public const string Hours = "{[HOURS]}";
        public const string Minutes = "{[MINUTES]}";
    }
}
