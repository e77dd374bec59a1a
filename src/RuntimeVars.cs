/*
 * Holds global static state read and written across the game: frame timing, the scene camera,
 * player side and difficulty, save location and data, and the three light colors DayNightMod
 * recomputes.
 */
using UnityEngine;

/// <summary>
/// Переменные времени исполнения.
/// </summary>
public static class RuntimeVars
{
    public static float deltaTime;
    public static float time;
    public static float deltaRealTime;
    public static float realtimeSinceStartup;
    public static float timeScale;
    public static EStartMode startMode;
    public static Camera sceneCamera;
    public static Vector3 cameraPos;
    public static ESide playerSide = ESide.Neutral;
    /// <summary>
    /// UnitModelInitData reads this when adapting AI units.
    /// </summary>
    public static EDifficulty difficultyLevel = EDifficulty.Normal;
    //google analytics
    public static GoogleAnalyticsV4 ga;
    public static Color unitLightColor;
    public static Color treeLightColor;
    public static Color buildingLightColor;
    public static string savedGameFolder;
    public static Save.Game savedGame;//что загружать или что было сохранено
    public static bool posterActivated;
}
