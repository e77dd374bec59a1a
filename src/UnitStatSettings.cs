/*
 * Data-only asset of per-stat conversion factors and multiplier curves for units.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UnitStat", menuName = "Asset/Settings/Unit stat")]
public class UnitStatSettings : ScriptableObject
{
    public float killsPerEffectivity;
    public float movePerStamina;
    public float timePerMorale;
    public float shootPerFirearms;
    public float killsPerMelee;
    public AnimationCurve progressMultiplier;
    public AnimationCurve stealthEfficiencyMultiplier;
    public AnimationCurve spottingEfficiencyMultiplier;

    /// <summary>
    /// Returns the level unchanged, so level 3 shows three stars.
    /// </summary>
    public static int GetStars(int level)
    {
        return level;
    }
}
