/*
 * Updates a unit's morale, kept in the range 0 to 1, from damage it deals and takes, and maps it
 * to threshold modifiers. UpdateStat turns the morale stat into per-damage-type scaling factors.
 * Each Update credits newly inflicted damage and applies side-weighted incoming damage. It then
 * regenerates morale toward an HP-based target, or decays it down to that target. It returns
 * whether the modifier band changed.
 */
using UnityEngine;

namespace GOAP.Modifier;

public class Morale
{
    private UnitModel data;

    /// <summary>
    /// Holds totalInflictedDamage as of the last credited update, so that only damage dealt since
    /// then raises morale.
    /// </summary>
    public float lastFrameInflictedDamage;

    /// <summary>
    /// These factors are read from curves at the morale stat by UpdateStat and stay fixed until it
    /// runs again.
    /// </summary>
    private float regenerationBoost;

    private float artilleryShellImpact;

    private float artillerySolidShotImpact;

    private float artilleryCanisterImpact;

    private float meleeImpact;

    private float firearmsImpact;

    public MoraleThresholdModifiersProperties ThresholdModifiers { get; private set; }

    public Morale(UnitModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
        UpdateStat();
        // Seeding with the current total keeps damage dealt before construction from being
        // credited.
        lastFrameInflictedDamage = data.totalInflictedDamage;
        // This sets ThresholdModifiers before the first frame; at dt 0 regeneration adds nothing,
        // but damage terms and the decay step still apply.
        Update(0f);
    }

    public void UpdateStat()
    {
        float x = data.actualData.morale;
        UnitPreference.MoraleMoraleBonus moraleMoraleBonus = MonoBehaviourSingleton<UnitPreference>.instance.moraleMoraleBonus;
        regenerationBoost = moraleMoraleBonus.regeneration.Evaluate(x);
        meleeImpact = moraleMoraleBonus.getMeleeDamage.Evaluate(x);
        firearmsImpact = moraleMoraleBonus.getSmallArmsDamage.Evaluate(x);
        artilleryShellImpact = moraleMoraleBonus.getArtilleryShellDamage.Evaluate(x);
        artillerySolidShotImpact = moraleMoraleBonus.getArtillerySolidShotDamage.Evaluate(x);
        artilleryCanisterImpact = moraleMoraleBonus.getArtilleryCanisterDamage.Evaluate(x);
    }

    public void Destroy()
    {
        data = null;
        ThresholdModifiers = null;
    }

    public bool Update(float dt)
    {
        // The target grows from 0.5 at no HP to 1 at full HP, e.g. 600 of 800 HP gives 0.875.
        float num = 0.5f * data.HP / data.MaxHP + 0.5f;
        Entity.MoraleImpacts moraleImpacts = data.moraleImpacts;
        float num2 = data.totalInflictedDamage - lastFrameInflictedDamage;
        if (num2 > 0f)
        {
            // The bonus type follows whether the unit is in melee now (MeleeCombat), not how the damage
            // was dealt.
            data.morale += num2 * ((!data.flags[(int)EUnitState.MeleeCombat]) ? moraleImpacts.inflictedRangeDamage : moraleImpacts.inflictedMeleeDamage);
            lastFrameInflictedDamage = data.totalInflictedDamage;
        }

        // Rows of damagePerAttackSide are sides: 0 and 1 take the flank weight, 2 front, 3 rear, 5
        // omnidirectional melee, and 4 is added unweighted.
        float num3 = MoraleCalculate(0) * moraleImpacts.getFlankDamage;
        float num4 = MoraleCalculate(1) * moraleImpacts.getFlankDamage;
        float num5 = MoraleCalculate(3) * moraleImpacts.getRearDamage;
        float num6 = 0f;
        num6 += MoraleCalculate(2) * moraleImpacts.getFrontDamage;
        num6 += MoraleCalculate(5) * moraleImpacts.getOmniDirMeleeDamage;
        num6 += num3 + num4;
        num6 += num5;
        num6 += MoraleCalculate(4);
        // Charging scales incoming damage effects by chargeMoraleEffect instead of 1.
        float num7 = ((!data.flags[(int)EUnitState.Charging]) ? 1f : data.entProps.chargeMoraleEffect);
        // Damage terms are not multiplied by dt; the curve is read at HP divided by 4000.
        data.morale += num6 * num7 * MonoBehaviourSingleton<UnitPreference>.instance.moraleNumberDependencyCurve.Evaluate(data.HP / 4000f);
        // Regeneration applies only below the target and is halved when this update's damage sum
        // is negative.
        if (data.morale < num)
        {
            data.morale += MonoBehaviourSingleton<UnitPreference>.instance.moraleLowLevelBoost.Evaluate(Mathf.Clamp01(data.morale)) * regenerationBoost * moraleImpacts.regeneration * MonoBehaviourSingleton<UnitPreference>.instance.altitudeMoraleDependency.Evaluate(data.altitude) * (1f + data.SkillData.regenerationMoraleImpact) * dt * ((!(num6 < 0f)) ? 1f : 0.5f);
        }

        if (data.morale > num)
        {
            // Above the target, morale decays toward it by RuntimeVars.deltaTime/30 of the gap,
            // e.g. 0.03 closes 0.1%, using that value rather than dt.
            data.morale = Mathf.Lerp(data.morale, num, RuntimeVars.deltaTime / 30f);
        }

        data.morale = Mathf.Clamp01(data.morale);
        MoraleThresholdModifiersProperties thresholdModifiers = ThresholdModifiers;
        ThresholdModifiers = GetThresholdModifiers(data.morale);
        // Bands are compared by reference, so getting the same band object again returns false.
        return !ReferenceEquals(thresholdModifiers, ThresholdModifiers);
    }

    /// <summary>
    /// Columns are damage types, as the weights show: 0 melee, 1 small arms, 2 solid shot, 3 shell,
    /// 4 canister; melee and small arms also add skill-based impacts.
    /// </summary>
    private float MoraleCalculate(int side)
    {
        float num = 0f;
        Entity.MoraleImpacts moraleImpacts = data.moraleImpacts;
        num += artilleryShellImpact * moraleImpacts.getArtilleryShellDamage * data.damagePerAttackSide[side, 3];
        num += artillerySolidShotImpact * moraleImpacts.getArtillerySolidShotDamage * data.damagePerAttackSide[side, 2];
        num += artilleryCanisterImpact * moraleImpacts.getArtilleryCanisterDamage * data.damagePerAttackSide[side, 4];
        num += meleeImpact * (moraleImpacts.getMeleeDamage + data.skillData.getMeleeDamageMoraleImpact) * data.damagePerAttackSide[side, 0];
        return num + firearmsImpact * (moraleImpacts.getSmallArmsDamage + data.skillData.getSmallArmsDamageMoraleImpact) * data.damagePerAttackSide[side, 1];
    }

    /// <summary>
    /// Bands are tested from heroic downward and the first one met wins; anything below wavering is
    /// routing.
    /// </summary>
    private static MoraleThresholdModifiersProperties GetThresholdModifiers(float morale)
    {
        MoraleThresholdModifiers moraleThresholdModifiers = MonoBehaviourSingleton<UnitPreference>.instance.moraleThresholdModifiers;
        UnitPreference.MoraleThreshold moraleThreshold = MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold;
        if (morale >= moraleThreshold.heroic)
        {
            return moraleThresholdModifiers.heroic;
        }

        if (morale >= moraleThreshold.eager)
        {
            return moraleThresholdModifiers.eager;
        }

        if (morale >= moraleThreshold.confident)
        {
            return moraleThresholdModifiers.confident;
        }

        if (morale >= moraleThreshold.steady)
        {
            return moraleThresholdModifiers.steady;
        }

        if (morale >= moraleThreshold.wavering)
        {
            return moraleThresholdModifiers.wavering;
        }

        return moraleThresholdModifiers.routing;
    }
}
