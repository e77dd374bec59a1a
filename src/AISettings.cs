/*
 * Holds the AI tuning values as one editable asset, grouped under Inspector headers for goal
 * priority, fallback, reinforcements, column-to-line switching, enemy strength error under fog of
 * war, general, objective points, charge, supply, scanner and UI. The class holds no logic. Its
 * tooltips give the expressions the values are meant to enter. Range attributes only limit the
 * Inspector slider, so a value set from code or written straight into the asset is not clamped.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AISettings", menuName = "Asset/Settings/AI")]
public class AISettings : ScriptableObject {
    [Tooltip("Min morale value to be involved in fight")]
    [Range(0.0f, 0.1f)]
    public float alliesMoraleThresholdToFight;
    [Range(1.0f, 100.0f)]
    public float minUnitTimeToChangeGoal;
    [Tooltip("Used to calculate min distance to stop before goal: (aiObject.ResponseAreaRadius * defaultMovementAccuracy)")]
    public float defaultMovementAccuracy;
    [Tooltip("Used to calculate min distance to stop before rally point. Used in case if there are not enemies around the goal")]
    public float safeDistance;
    [Range(1.0f, 1000)]
    public float minDelayBeforeHoldPosition = 300.0f;
    [Tooltip("Enable/Disable using stalled units")]
    public bool reuseStalledUnits;

    [Header("Priority update")]

    [Tooltip("Delay between two AI logic updates")]
    [Range(50.0f, 100.0f)]
    public float priorityUpdatePeriod;
    [Tooltip("Used to reduce placeholder priority in making decision to cancel task and go back to the placeholder. Expression: (placeholderPriority * placeholderPriorityFactor > aiData.assignedGoal.priority)")]
    public float placeholderPriorityFactor = 0.7f;
    [Tooltip("How long we will not chase enemies after manual fallback from AI Commander")]
    public float delayAfterManualFallback = 500.0f;
    public Vector2 unmergerRectScaleFactor = new Vector2(1.0f, 1.0f);
    [Range(1.0f, 1.5f)]
    public float relativeStrenghtFactor;
    [Tooltip("Used in award calculation: award = (target.Priority * basePriorityFactor) * Mathf.Exp(-distance * distance)")]
    public float basePriorityFactor;
    [Tooltip("Used for risk calculation: risk = relativeStrength * (1.0f + relativeAltitude) * (1.0f + distance) * riskFactor + 1.0f")]
    public float riskFactor;
    [Tooltip("Used for distance calculation: distance = (averageAlliesTime * (targetRetreating ? retreatDistanceFactor : 1.0f)) / distanceFactor")]
    public float distanceFactor;
    [Tooltip("Used for relative altitude calculation: relativeAltitude = goal.averageEnemiesAltitude / relativeAltitudeFactor")]
    public float altitudeFactor;
    [Tooltip("Used for distance calculation: distance = (averageAlliesTime * (targetRetreating ? retreatDistanceFactor : 1.0f)) / distanceFactor")]
    public float retreatDistanceFactor;
    [Tooltip("For unit goal. Only enemies inside this radius will be taken into enemy strength sum")]
    public float enemiesDistanceThreshold;
    [Tooltip("For objective point goal. Only enemies inside this radius will be taken into enemy strength sum")]
    public float enemiesDistanceThresholdObjectviePoint;
    [Tooltip("Condition to trigger DEFEND goal. Full expression: goal.IsAISide && enemiesToAllies > enemiesStenghtFactorForDefense && enemiesToAllies < fallbackThreshold")]
    public float enemiesStenghtFactorForDefense;
    [Tooltip("Goal will not be executed if goal.award < minGoalAwardToExecute")]
    public float minGoalAwardToExecute;
    [Tooltip("Goal will not be executed if goal.averageAlliesTime >= distanceThesholdToExecute")]
    public float distanceThesholdToExecute;
    [Tooltip("Used as a threshold to switch to new task. Will be switched if (NewGoal.priority + 1.0f)/(OldGoal.priority + 1.0f) > relativePriorityToSkip")]
    public float relativePriorityToSkip;

    [Header("Fallback")]

    [Tooltip("Condition to fallback: (1.0f + goal.enemiesStrength) / (1.0f + alliesStr) > enemiesStenghtFactorForFallback")]
    public float enemiesStenghtFactorForFallback;
    [Tooltip("Fallback duration")]
    public float fallBackAIDuration;
    [Tooltip("Additional threshold to fallback stalled AI unit. Full expression: !ally.State(Retreating) && ally.ammunitionCurrentCost > 0 && enemiesToAlliesStrength > enemiesStrengthFactorForFallBackMovement")]
    public float enemiesStrengthFactorForFallBackMovement;
    [Tooltip("Additional threshold to fallback NOT stalled AI unit. Full expression: (enemiesToAllies > enemiesStenghtFactorForFallback) && (goal.averageAlliesTime < responseRangeFactorForAIFallback * goal.ResponseAreaRadius)")]
    public float responseRangeFactorForAIFallback;
    [Tooltip("Ray casting: will be applied if intersection with enemies is happened (finalDistanceMultiplier += multiplier)")]
    public float distanceScannerFactorEnemies;
    [Tooltip("Ray casting: will be applied if intersection with enemies is happened (finalDistanceMultiplier += multiplier)")]
    public float distanceScannerFactorAllies;

    [Header("Reinforcements")]

    [Tooltip("Unit will not be used as reinforcement if enemiesToAlliesStrength <= maxReinforcementFactor")]
    public float maxReinforcementFactor;
    [Tooltip("Reduces enemies strength. (strengthThreshold = goal.enemiesStrength / enemiesStenghtFactorForReinforcement)")]
    public float enemiesStenghtFactorForReinforcement;

    [Header("Artillery auto column")]

    [Tooltip("All units except artillery. Min path length threshold to switch from column to line formation")]
    public float autoColumnToLineCommonThreshold;
    [Tooltip("Artillery only. Min path length threshold to switch from column to line formation")]
    public float autoColumnToLineArtilleryThreshold;

    [Header("Enemy strength error range")]
    [Tooltip("Min range for: EnemyStrengthError = Random.Range(fowLowErrorThresholdFactor, fowHighErrorThresholdFactor) * strengthDifference")]
    public float fowLowErrorThresholdFactor;
    [Tooltip("Max range for: EnemyStrengthError = Random.Range(fowLowErrorThresholdFactor, fowHighErrorThresholdFactor) * strengthDifference")]
    public float fowHighErrorThresholdFactor;

    [Header("General")]
    [Tooltip("Used to calculate min distance to stop before supported unit")]
    public float generalZOffset;
    [Tooltip("Delay between general relocation")]
    public float generalDelayToMove;
    [Tooltip("UnitScore factor for skirmishers and artillery. Used to boost priority to support")]
    public float artillerySkirmishersGeneralPriorityModifier;

    [Header("Objective points")]
    [Tooltip("Objective point threshold. If (1.0f + aiSideScore) / (1.0f + totalScore) < aiDefendRatio then Objective Points modifiers are applied.")]
    public float aiDefendRatio;
    [Tooltip("distanceFactor = aiSettings.distanceFactor * aiObjectiveAssaultAmount")]
    public float aiObjectiveAssaultAmount;
    [Tooltip("minGoalAwardToExecute = aiSettings.minGoalAwardToExecute * aiObjectiveAssaultAmountMinGoalAward")]
    public float aiObjectiveAssaultAmountMinGoalAward;
    [Tooltip("enemiesDistanceThresholdObjectivePoint = aiSettings.enemiesDistanceThresholdObjectviePoint * aiObjectiveAssaultAmountDistance")]
    public float aiObjectiveAssaultAmountDistance;
    [Tooltip("relativeStrengthFactor = aiSettings.relativeStrengthFactor * aiObjectiveAssaultAmountRelativeStrength")]
    public float aiObjectiveAssaultAmountRelativeStrength;
    [Tooltip("riskFactor = aiSettings.riskFactor * aiObjectiveAssaultAmountRiskFactor")]
    public float aiObjectiveAssaultAmountRiskFactor;
    [Tooltip("relativeAltitudeFactor = aiSettings.altitudeFactor * aiObjectiveAssaultAmountAltitudeFactor")]
    public float aiObjectiveAssaultAmountAltitudeFactor;

    [Header("Charge")]
    [Tooltip("For both sides strength power factor bonus for covered units (recommended range: [0, 1]")]
    public float chargeCoveredUnitPowerFactor;
    [Tooltip("Enemy artillery range attack fire power factor (recommended range (0, 1]")]
    public float chargeArtilleryPowerFactor;
    /// <summary>
    /// Both this tooltip and the Supply header attach to supplyDelayToMove, the next field
    /// declared.
    /// </summary>
    [Tooltip("Cooldown before switching to new target")]
    [Header("Supply")]
    public float supplyDelayToMove;

    [Header("Scanner")]

    public float chaseStrengthFactor = 0.7f;
    public float rayWidthFactor = 0.125f;

    [Tooltip("Enemy range attack fire power factor (recommended range (0, 1]")]
    public float aiChargeStrengthFactor = 0.01f;

    [Header("UI")]
    public Sprites sprites;

    /// <summary>
    /// Serializable is needed for Unity to save the nested struct's sprite references inside the
    /// asset.
    /// </summary>
    [System.Serializable]
    public struct Sprites {
        public Sprite playerIndication;
        public Sprite hudIndication;
    }
}
