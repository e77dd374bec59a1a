/*
 * Text placeholder tokens wrapped in percent signs, for hours, minutes and seconds in long and
 * short form, battle day and time, side and point name.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UI.Battle;
using Sound;
using UI.Battle.General;

    /// <summary>
    /// Being const, each token is copied into the code that uses it, so changing one requires
    /// rebuilding those users.
    /// </summary>
    public static class ExtendedVars
    {
        public const string HOURS = "%HOURS%";
        public const string MINUTES = "%MINUTES%";
        public const string SECONDS = "%SECONDS%";
        public const string HOURS_SHORT = "%HOURS_SHORT%";
        public const string MINUTES_SHORT = "%MINUTES_SHORT%";
        public const string SECONDS_SHORT = "%SECONDS_SHORT%";
        public const string BATTLE_DAY = "%BATTLE_DAY%";
        public const string BATTLE_TIME = "%BATTLE_TIME%";
        public const string SIDE = "%SIDE%";
        public const string POINT_NAME = "%POINT_NAME%";
    }
