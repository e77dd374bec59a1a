/// <summary>
/// Holds game-wide option flags and scale factors as fields of one shared component reached through
/// the MonoBehaviourSingleton base; this class only sets default values and does not read or change
/// them itself.
/// </summary>
public class PlayerPreferences : MonoBehaviourSingleton<PlayerPreferences>
{
	public bool alignedDeadSprites;
	public bool freezeMeleeInFortification;
	public bool disableFortificationBlueprints;
	public bool showEnemyAttackSectors = false;
	public bool showAll;
	public bool enableAI;
	public bool enableRandom;
	public bool enableFow;
	public bool enableLos;
	public bool debugLOS;
	public bool debugEnemyLOS;
	public bool debugTerrainModifiers;
	public bool debugCells;
	public bool newDefenseLines;
	public bool losOptimization = true;
	public float touchSelectRadius = 10f;
	public bool enableMapBorders = true;
	public float buildingScale = 1f;
	public float treesScale = 1f;
	public float projectilesScale = 1f;
}
