/*
 * Holds game-wide constants and static settings. Init builds the save-file paths under Unity's
 * persistent data folder and loads the shared settings objects, so gameSettings, officersSettings,
 * masks and defaultFormationData stay null until Init has run.
 */
using UnityEngine;

public static class Config
{
    public const float animationSwitchDelay = .3f;

    public static Color unitRectColor = new(.60784316f, .8039216f, .60784316f, .38f);

    public const int SECTORS_COUNT = 9;
    public const int TOTAL_SECTORS = 16;

    /// <summary>
    /// TOTAL_SECTORS times this angle covers a full circle: 16 × 22.5 = 360 degrees.
    /// </summary>
    public const float DEGREE_PER_SECTOR = 22.5f;
    public const float RADIANS_PER_SECTOR = 0.3926991f; // 22.5f * Mathf.Deg2Rad

    public const float SOLDIER_MESH_Y_POS = 13;

    /// <summary>
    /// COVER_MIN is kept above zero, so the lower bound of the cover range is never exactly zero.
    /// </summary>
    public const float COVER_MAX = 2;
    public const float COVER_MIN = .001f;

    public static GroupFormationData defaultFormationData;

    public static string OPTIONS_FILE;
    public static string CURRENT_CONTROLS_FILE;

    public static GameSettings gameSettings;

    public static OfficerAppearanceSettings officersSettings;

    public static MaskTextures masks;

    public const float DEFAULT_GAME_SPEED = 5;

    public const string VERSION = "1.0 rev.20111";

    public const float MAX_FLAG_SPEED = 20f;

    public static Vector3 ARROW_OFFSET_NORMAL = new(0f, 0f, 0f);
    public static Vector3 ARROW_OFFSET_SHADOW = new(0f, -0.5f, -10f);

    public const float ARROW_FADE_LENGTH = 50f;
    public const float ARROW_WIDTH = 25f;
    public const float ATTACK_ARROW_DELAY = 1f;
    public const float ATTACK_ARROW_FADEOUT = 0.4f;

    public const int ARROW_MAX_CONTROL_POINTS = 250;
    public const int ARROW_POINTS_PER_SEGMENT = 10;

    public const float ARROW_MIN_DISTANCE = 30f;
    public const float ARROW_START_DISTANCE = 40f;

    public const int MAX_MESH_SIZE = 4000;
    public const int MAX_TRAILS = 2000;
    public const int MAX_SHOOT_HIT_EFFECTS = 1000;
    public const string DEAD_DOTS_BANK = "Prefabs/Data/deadSprites";
    public const string ANIMATION_MASKS = "Prefabs/Data/animMasks";

    public const int MAX_SELECTED_UNITS = 15;

    public const int MIN_RESOLUTION_X = 1366;
    public const int MIN_RESOLUTION_Y = 768;

    /// <summary>
    /// Must run before any code reads the file paths or loaded settings. Both paths are built by
    /// appending a file name to Application.persistentDataPath.
    /// </summary>
    public static void Init()
    {
        OPTIONS_FILE = Application.persistentDataPath + "/ioptions.bin";
        CURRENT_CONTROLS_FILE = Application.persistentDataPath + "/controls.bin";

        gameSettings = GameSettings.Load();
        officersSettings = OfficerAppearanceSettings.Load();
        masks = MaskTextures.Load();

        // GroupFormationData.Load returns null when no prefab exists at Prefabs/Formation/Group,
        // so defaultFormationData may stay null.
        defaultFormationData = GroupFormationData.Load("Group");
    }

    public const float MIN_LOS_TIME = 8;
    public const float MAX_LOS_TIME = 60;

    public const float MIN_LOS_ALPHA = 0.5584f;
    public const float MAX_LOS_ALPHA = 0.8376f;

    public const float STATS_UPDATE_DELAY = 1;

    public const float SAFE_AREA_MIN_DIST = 120;

    public const string DEVELOPMENT_SCENE_NAME = "Development";
}
