/*
 * Returns translated UI strings from fixed term keys. Officer rank names are translated once on
 * the first call and reused after that. Every other property and method looks its term up again on
 * each call.
 */
namespace I2.Loc
{
public static class StaticKey
{
    static string[] officerRank;
    public static string OfficerRank(EOfficerRank rank)
    {
        if (officerRank == null)
        {
            // Ranks 0 to 6 are cached under keys such as "Shared/Rank/" followed by the enum name.
            // Any rank outside that range returns an empty string.
            int max = 7;
            officerRank = new string[max];
            for (int i = 0; i < max; i++)
                officerRank[i] = ScriptLocalization.Get("Shared/Rank/" + ((EOfficerRank)i).ToString());
        }
        int rankIndex = (int)rank;
        return rankIndex >= 0 && rankIndex < officerRank.Length ? officerRank[rankIndex] : string.Empty;
    }

    public static class Shared
    {
        public static string HpLabel(IUnitDataProvider unit)
        {
            // Artillery units show a "Guns" label. Every other kind shows "Soldiers".
            return unit.Kind == EUnitKind.Artillery ? ScriptLocalization.Get("Shared/Guns") : ScriptLocalization.Get("Shared/Soldiers");
        }

        public static string Brigade => ScriptLocalization.Get("Shared/Brigade");
        public static string Brigades => ScriptLocalization.Get("Shared/Brigades");
        public static string FreeDivisionName => ScriptLocalization.Get("Shared/FreeDivisionName");
        public static string EmptyOfficerName => ScriptLocalization.Get("Shared/EmptyOfficerName");
        /// <summary>
        /// The key ends with the enum value's name.
        /// </summary>
        public static string BattleResult(EBattleResult result) => ScriptLocalization.Get("Shared/BattleResult/" + result);

        public static class Button
        {
            public static string Sell => ScriptLocalization.Get("Shared/Button/Sell");
            public static string Buy => ScriptLocalization.Get("Shared/Button/Buy");
            public static string Hire => ScriptLocalization.Get("Shared/Button/Hire");
            public static string Dismiss => ScriptLocalization.Get("Shared/Button/Dismiss");
        }

        public static class Weapon
        {
            public static string Carbines => ScriptLocalization.Get("Shared/Weapon/Carbines");
            public static string Guns => ScriptLocalization.Get("Shared/Weapon/Guns");
            public static string Rifles => ScriptLocalization.Get("Shared/Weapon/Rifles");
            public static string Melee => ScriptLocalization.Get("Shared/Weapon/Melee");
            public static string Damage => ScriptLocalization.Get("Shared/Weapon/Damage");
            public static string Available => ScriptLocalization.Get("Shared/Weapon/Available");
            public static string NotAvailable => ScriptLocalization.Get("Shared/Weapon/NotAvailable");
        }
    }
}
}
