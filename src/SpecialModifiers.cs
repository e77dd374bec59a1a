/*
 * Holds global tuning numbers in a serializable class whose instance sits on a MonoBehaviour, so
 * the values are edited and saved in the Unity inspector. Header attributes only group fields in
 * the inspector, and Range attributes only clamp input made there. Its one method maps an attack
 * side to a ranged damage factor: both flanks share one factor, and any side it does not list
 * throws.
 */
using System;
using UnityEngine;

/// <summary>
/// Global tuning values. Values saved in the inspector replace these defaults.
/// </summary>
[Serializable]
public class SpecialModifiersProperties
{
    // Run
    public float runSpeedModifier = 4;
    public float runRotationSpeedModifier = 4;

    // Road column
    [Header("Road column formation")]
    public float roadColumnSpeedModifier = 1.05f;
    public float roadColumnMeleeModifier = .5f;
    public float roadColumnEfficiencyModifier = .1f;
    public float roadColumnRotationSpeedModifier = 3.0f;

    // Chase
    [Header("Chase")]
    public float chaseDuration = 250;

    // Fallback
    [Header("Fallback")]
    public float fallBackReloadSpeedModifier = .7f;
    /// <summary>
    /// Artillery keeps separate fall-back reload and speed entries beside the general ones.
    /// </summary>
    public float fallBackArtilleryReloadSpeedModifier = .1f;
    public float fallBackSpeedModifier = .5f;
    public float fallBackSpeedArtilleryModifier = 1.25f;
    public float fallBackDuration = 60;

    // Retreat
    [Header("Retreat")]
    public float retreatSpeedArtilleryModifier = 1.37f;
    public float retreatSpeedModifier = 5f;
    public float retreatMeleeModifier = .5f;
    /// <summary>
    /// Range only clamps inspector input; values assigned in code are not limited.
    /// </summary>
    [Range(0, 1)] public float minMoraleForChargeThreshold;
    /// <summary>
    /// This has no initializer, so it is 0 until set in the inspector or in code. The same holds
    /// for the two friendly fire minimums and collateralMinDistanceThreshold below.
    /// </summary>
    public float retreatEfficiencyModifier;

    // Artillery projectiles
    [Header("Artillery projectiles")]
    public float shellShotEffectiveRangeModifier = .7f;
    public float shellBaseReloadModifier = 1.25f;
    public float shellProjectileDamageModifier = 1.4f;
    public float shellProjectileRandLowModifier = 2;

    /// <summary>
    /// These four mirror the shell fields above, one canister entry for each shell entry.
    /// </summary>
    public float canisterShotEffectiveRangeModifier = .3f;
    public float canisterBaseReloadModifier = .5f;
    public float canisterProjectileDamageModifier = 2.5f;
    public float canisterProjectileRandLowModifier = .01f;

    [Header("Friendly fire")]
    public float unitMinFriendlyFireThreshold;
    public float artilleryMinFriendlyFireThreshold;
    public float artilleryMaxFriendlyFireThreshold = 1;
    /// <summary>
    /// Both hold thresholds are clamped to 0 to 1 only in the inspector, and both default to 0.85.
    /// </summary>
    [Range(0, 1)] public float friendlyFireHoldThreshold = .85f;
    [Range(0, 1)] public float aiFriendlyFireHoldThreshold = .85f;

    public float collateralMinDistanceThreshold;

    // Melee
    [Header("Melee")]
    public float meleeSpeedPenaltyEnemy = .1f;
    public float meleeSpeedPenaltyFriend = .5f;
    public float meleeRandLow = 70;
    public float meleeRandHi = 150;
    public float damageConstantMelee = 1;
    public float meleeMultiplePenalty = .5f;

    // Fire Arc
    [Header("Fire Arc")]
    [Range(0f, 1f)] public float fireArcThreshold = .2f;
    /// <summary>
    /// Only fireArcThreshold, holdArtilleryFireArcThreshold and artilleryFireArcThreshold carry a 0
    /// to 1 Range. The other arc values take any number in the inspector.
    /// </summary>
    public float fireArcAngleRangeFactor = .1f;
    public float targetFireArcThreshold = .6f;
    public float holdFireArcThreshold = .5f;
    public float holdTargetFireArcThreshold = .5f;
    [Range(0f, 1f)] public float holdArtilleryFireArcThreshold = .4f;

    [Range(0f, 1f)] public float artilleryFireArcThreshold = .45f;
    public float artilleryFireArcAngleRangeFactor = .25f;

    // Sprites death
    [Header("Sprites death")]
    [Range(0f, 1f)] public float deathInFirstRowProbability = .9f;
    [Range(0f, 1f)] public float flankRangeForDeath = .5f;

    // Sprites movement
    [Header("Sprites movement")]
    public float spriteSpeedMultiplier = 1.5f;
    public float spriteSpeedAccelerateDistance = 15;
    public float spriteSpeedAcceleratePower = 1.5f;

    /// <summary>
    /// The entries here come as min and max pairs whose defaults keep min below max: 0.5 to 2.5 for
    /// both delays, 0.5 to 1 for speed and 50 to 100 for the update period.
    /// </summary>
    public float dotsTransitionDelayMin = .5f;
    public float dotsTransitionDelayMax = 2.5f;
    public float dotsRearrangeDelayMin = .5f;
    public float dotsRearrangeDelayMax = 2.5f;
    public float dotsMeleeMaxDist = 100;

    public float dotsSpeedMin = .5f;
    public float dotsSpeedMax = 1f;
    public float dotsSpeedUpdatePeriodMin = 50;
    public float dotsSpeedUpdatePeriodMax = 100;

    // Collateral
    [Header("Collateral")]
    public float collateralFactorFriendly = .05f;
    public float collateralFactorEnemy = .1f;

    // Target Switch
    [Header("Target Switch")]
    public float targetSwitchDelay = 10;
    public float targetSwitchDistanceThreshold = .8f;
    public float targetSwitchMinDistance = 30;
    public float fallbackTargetSwitchDistanceThreshold = 1.1f;

    // Skirmishers
    [Header("Skirmishers")]
    public float skirmishSpeedModifier = 1.3f;
    public float skirmishSpeedArtilleryModifier = 1.3f;

    // Range attack side modifiers
    [Header("Range attack side modifiers")]
    public float attackFactorFront = 1;
    /// <summary>
    /// GetRangeDamageModifier returns these four factors. With the defaults, a hit in either flank
    /// gives 2, a hit in the rear gives 3, and front and collateral hits give 1.
    /// </summary>
    public float attackFactorFlanks = 2;
    public float attackFactorRear = 3;
    public float attackFactorCollateral = 1;
    
    // Limbering
    [Header("Limbering")]
    [Tooltip("Min path length threshold to enable limbering")]
    public float limberingSwitchDistance = 600;
    
    /// <summary>
    /// The (1, 50) in the tooltip is text only, because no Range attribute limits this field.
    /// </summary>
    [Header("Strength")]
    [Tooltip("Range attack power factor (1, 50)")]
    public float strengthFirePowerFactor = 20;
    [Tooltip("Melee attack power factor")]
    public float strengthMeleePowerFactor = 1;

    // Other
    [Header("Other")]
    public float fireAtWillMin = 1.25f;
    public float fireAtWillMax = 2.2f;
    public float capturedPointRegenSpeed = 2;
    public float neutralPointLosingSpeed = 2;
    public float objectiveCaptureFactor = 200f;
    public float meleeTargetDurationMin = 2;
    public float meleeTargetDurationMax = 10;
    /// <summary>
    /// These two values are ints, unlike the floats around them, and they default to 2 and 4.
    /// </summary>
    public int maximumMeleeGrouping = 2;
    public int maximumMeleeGroupingVsArtillery = 4;
    /// <summary>
    /// The inspector accepts only 90 to 180 for this value.
    /// </summary>
    [Range(90f, 180f)] public float flippingThreshold = 90f;
    public float artilleryUnloadDuration = 5;
    public float minRange = 100;
    public float invisibleDelay = 30;
    public float convexityThreshold = 20;
    public float commonRelativeMeleeFactor = 1;
    public float cavalryRelativeMeleeFactor = 1;

    /// <summary>
    /// Both flanks share one factor. Any EAttackSide value without a case here throws, so new sides
    /// need an entry.
    /// </summary>
    public float GetRangeDamageModifier(EAttackSide impact) =>
        impact switch
        {
            EAttackSide.AttackedInFlankLeft or EAttackSide.AttackedInFlankRight => attackFactorFlanks,
            EAttackSide.AttackedInFront => attackFactorFront,
            EAttackSide.AttackedInRear => attackFactorRear,
            EAttackSide.AttackedCollateral => attackFactorCollateral,
            _ => throw new Exception($"unknown attack side {impact}")
        };
}

public class SpecialModifiers : MonoBehaviour
{
    /// <summary>
    /// Nothing in code initializes this field. Unity creates and fills it when the component is
    /// deserialized, because its class is Serializable, and the field defaults above apply where no
    /// value was saved.
    /// </summary>
    public SpecialModifiersProperties properties;
}
