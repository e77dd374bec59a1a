/// <summary>
/// Accumulates one unit's skill and commander bonuses. UnitModelInitData.UpdateSkills clears and
/// refills it, and ActualData adds it onto currentData. Clear resets every field to 0 except
/// officerEfficiency, which multiplies efficiency.
/// </summary>
public class SkillData
{
    public float ammunitionTotalCost;
    public BaseUnitData bonusData;
    public float rotationSpeed;
    public float canisterDamage;
    public float solidDamage;
    public float shellDamage;
    public float horseSpeed;
    public float chargeDamage;
    public float stealth;
    public float spotting;
    public float regenerationMoraleImpact;
    public float getMeleeDamageMoraleImpact;
    public float getSmallArmsDamageMoraleImpact;
    public float baseReload;
    public float effectiveRange;
    public float moveSpeed;
    public float experience;
    public float cover;
    public float accuracy;
    public float commandRadius;
    /// <summary>
    /// Its neutral value is 1 because it multiplies. UpdateSkills scales it down when command falls
    /// short of the unit's requirement.
    /// </summary>
    public float officerEfficiency = 1f;

    /// <summary>
    /// Returns every bonus to having no effect, so each UpdateSkills pass starts from nothing
    /// instead of stacking on the last one.
    /// </summary>
    public void Clear()
    {
        ammunitionTotalCost = 0f;
        bonusData.Clear();
        rotationSpeed = 0f;
        canisterDamage = 0f;
        solidDamage = 0f;
        shellDamage = 0f;
        horseSpeed = 0f;
        chargeDamage = 0f;
        stealth = 0f;
        spotting = 0f;
        regenerationMoraleImpact = 0f;
        getMeleeDamageMoraleImpact = 0f;
        getSmallArmsDamageMoraleImpact = 0f;
        baseReload = 0f;
        effectiveRange = 0f;
        moveSpeed = 0f;
        experience = 0f;
        cover = 0f;
        accuracy = 0f;
        commandRadius = 0f;
        officerEfficiency = 1f;
    }
}
