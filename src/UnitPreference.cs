/*
 * Scene-wide singleton holding unit tuning values, mostly floats and animation curves set in the
 * inspector: morale and fatigue thresholds, appearance per unit kind, AI ranges, and surrender,
 * officer, supply and skirmisher settings. Awake pulls modifier data from three prefabs and turns
 * the retreat lookup sector from degrees into a cosine. It then attaches south and north animation
 * sets to each kind's appearance and registers the six appearances with the level's object
 * tracker. AppearanceForKind maps a unit kind to one of those six objects.
 */
using System;
using UnityEngine;

public class UnitPreference : MonoBehaviourSingleton<UnitPreference>
{
	#region Data
	// morale & fatigue structures
	public MoraleThreshold moraleThreshold;
	/// <summary>
	/// The threshold and bonus structs are inline inspector data. The prefabs beside them are read
	/// in Awake to fill the non-serialized modifier fields below.
	/// </summary>
	public MoraleMoraleBonus moraleMoraleBonus;
	public GameObject moraleThresholdModifiersPrefab;
	public FatigueThreshold fatigueThreshold;
	public FatigueStaminaBonus fatigueStaminaBonus;
	public GameObject fatigueModifiersPrefab;
	// other modificators
	public GameObject specialModifiersPrefab;
	/// <summary>
	/// These three fields are not saved with the scene; Awake assigns them from the prefabs'
	/// components, so they hold nothing useful before Awake runs.
	/// </summary>
	[NonSerialized]
	public SpecialModifiersProperties specialModifiers;
	[NonSerialized]
	public MoraleThresholdModifiers moraleThresholdModifiers;
	[NonSerialized]
	public FatigueModifiersProperties fatigueModifiers;

	// appearance
	public GameObject unitAnimationsPrefab;
	public Material enemyHighlightMaterial;
	public Material friendHighlightMaterial;
	public Material shadowHighlihtMaterial;
	public Material fortificationHighlihtMaterial;
	/// <summary>
	/// One appearance object per unit kind. Awake gives each its south and north animations from
	/// unitAnimationsPrefab's AnimationsPack, and AppearanceForKind hands them out.
	/// </summary>
	public AppearanceProperties artillery;
	public AppearanceProperties infantry;
	public AppearanceProperties cavalry;
	public AppearanceProperties general;
	public AppearanceProperties skirmish;
	public AppearanceProperties supply;

	public AnimationCurve coverCurve;
	public AnimationCurve moraleNumberDependencyCurve;
	public AnimationCurve moraleLowLevelBoost;
	public AnimationCurve stealthSizeDependency;
	[Tooltip("Evaluate(Dist to placeholder / placeholder radius)")]
	public AnimationCurve keepPlaceHolderCurve;
	public float minMeleeDmgFactor;
	public AnimationCurve meleeDotDependencyCurve;
	public float shadowTerrainPlaneFactor = 1;
	public float nearEnemyDist = 250f;
	public float formationApplyDelay = 10f;
	[Tooltip("Delay in real time seconds between Hold command and Hold Reset")]
	public float holdResetDelay = 1f;

	// enemy/obstacle evasion
	[Header("Evasion settings")]
	public AnimationCurve enemyEvasionDistFunc;
	public AnimationCurve obstacleEvasionDistFunc;

	// skills
	[Header("Efficiency skill")]
	public AnimationCurve efficiencyDependency;
	[Header("Melee skill")]
	public AnimationCurve meleeDependency;
	[Header("Firearms skill")]
	public AnimationCurve firearmsAIFirePowerDependency;
	public AnimationCurve firearmsReloadDependency;
	public AnimationCurve firearmsLowDependency;
	public AnimationCurve firearmsHiDependency;
	public AnimationCurve firearmsDamageDependency;
	public AnimationCurve firearmsRangeDependency;
	public UnitStatSettings unitStat;

	public float rangeScaleSpeed = 0.003f;
	public float minRangeScale = 1f;
	public float maxRangeScale = 1.05f;

	// attack arc settings
	public float arcAppearDisappearTime = 0.3f;
	public float arcVisibleTime = 3f;
	public float arcFadeoutTime = 2f;
	public float unitAnimationFPS = 12f;

	/// <summary>
	/// Range attributes in this class only bound inspector sliders; values assigned from code are
	/// not clamped.
	/// </summary>
	[Range(0f, 1f)]
	public float captionsVisibilityThreshold = 0.3f;

	// melee
	[Header("Melee settings")]
	public float meleeCheckDotsExpandFactor = 1.2f;
	public float artilleryAttackFlankDetectionThreshold = 600f;

	// raycast settings
	[Range(0.1f, 1.5f)]
	[Header("Raycast settings")]
	public float aiRaycastWidthMultiplyer = 0.5f;

	[Range(0.1f, 1.5f)]
	public float playerRaycastWidthMultiplyer = 0.5f;

	[Range(0.1f, 1.5f)]
	public float retreatRaycastWidthMultiplyer = 1f;

	[Range(0.1f, 1.5f)]
	public float raycastToPlaceholderWidthMultiplyer = 1.3f;

	[Range(0.1f, 1.5f)]
	public float surroundedRaycastWidthMultiplyer = 1f;

	[Range(0f, 1f)]
	public float retreatOutOfMapThreshold = 0.5f;
	/// <summary>
	/// For retreat search use retreatPointLookupSector/2 to the left and right sides of original vector
	/// </summary>
	[HideInInspector]
	public float retreatPointLookupSectorCos = 30;
	/// <summary>
	/// The cosine field is derived from this value in Awake and replaces its serialized 30. For
	/// example, the default 30 degrees becomes about 0.866, so changes made after Awake do not
	/// reach the cosine.
	/// </summary>
	[Range(5f, 50f)]
	public float retreatPointLookupSector = 30;
	public float fallbackTargetSwitchDelay = 2f;
	[Range(100f, 1000f)]
	public float retreatRayLength = 300;
	public float losTime = 6f;

	// arrows settings
	[Header("Arrows Settings")]
	public float arrowFadeoutDelay = 2.5f;
	public float arrowFadeoutTime = 0.4f;
	public float attackArrowFadeoutDelay = 1f;
	public float attackArrowFadeoutTime = 0.4f;
	public float groupArrowFadeoutDelay = 0.1f;
	public float groupArrowFadeoutTime = 0.4f;
	public float startArrowOffset = 50f;

	[Header("Fortify")]
	public RectTransform defaultFortificationHud;
	public GameObject attackCommandMarker;

	// chase
	[Header("Chase thresholds")]
	public float chaseStrengthFactor = 0.7f;
	public float chaseStrengthRadius = 400f;
	[Range(0f, 1f)]
	public float chaseMoraleThreshold = 0.5f;
	[Range(0f, 1f)]
	public float chaseFatigueThreshold = 0.5f;
	public float exhaustedDelay = 30f;

	public float visualFArcRatio = 1.05f;
	public bool enablePlayerUnmerge = true;

	/// <summary>
	/// A blank header only adds spacing in the inspector.
	/// </summary>
	[Header(" ")]
	[Range(0f, 90f)]
	public float angleThresholdToSurrender = 45f;
	public float threatGeneralDelay = 10f;
	public float threatSupplyDelay = 10f;

	[Header("Sprites altitude offsets")]
	public float supplyAltitudeOffset = 18f;
	public float artilleryAltitudeOffset = 15f;
	public float cavalryAltitudeOffset = 15f;
	public float infantryAltitudeOffset = 8f;

	public float warriorRotationDelay = 0.071f;
	public float flipTimeoutThreshold = 15f;
	public float unitAlphaAppearTime = 12f;
	public float unitAlphaDisappearTime = 12f;
	public float aiHoldStartDelay = 3f;

	public float skirmishersThreatRangeExtension;
	[Header("Supply settings")]
	public float minDistToLookForSupply = 6000f;
	public float supplyLowAmmoThreshold = 0.2f;
	public float supplyLowAmmoDelay = 6f;
	public float supplyEmptyDelay = 4f;
	public float supplyAIThreatRangeModifier = 1.5f;
	[Tooltip("Threshold is used to cancel supply movement to target. Cancel task if |originalScore*hp1 - currentScore*hp2| < Threshold")]
	public float supplyScoreDeltaThreshold = 0.3f;
	[Tooltip("Change target threshold for supply unit. |originalScore*hp1 - currentScore*hp2| < ChangeTargetThreshold")]
	public float supplyChangeTargetThreshold = 0.4f;
	[Tooltip("Min score threshold to be considered to supply")]
	public float supplyMinScoreThreshold = 0.6f;

	/// <summary>
	/// Max angle gap during angle areas merging
	/// </summary>
	[Tooltip("Max gap threshold between sectors to be merged")]
	public float surrenderMaxGapThreshold = 45f;
	[Header("Surrender settings")]
	[Tooltip("Evaluate(captive hp / attacker hp) for range attack")]
	public AnimationCurve surrenderRangeHPProbability;
	[Tooltip("Evaluate(captive hp / attacker hp) for melee attack")]
	public AnimationCurve surrenderMeleeHPProbability;
	[Tooltip("Evaluate(base morale)")]
	public AnimationCurve surrenderBaseMoraleProbability;
	[Tooltip("Evaluate(current hp / base hp)")]
	public AnimationCurve surrenderCasualtiesProbability;
	[Tooltip("Evaluate(Sum of all allies hp / Sum of all enemies hp in threat area)")]
	public AnimationCurve surrenderEnemiesHPProbability;
	[Tooltip("Evaluate(melee dots count / alive dots count). Evaluated value is used as multipliers for the surrenderMeleeHPProbability curve")]
	public AnimationCurve surrenderMeleeFactor;
	[Tooltip("Evaluate(enemies sector coverage / 360 degrees). MaxGamThreshold is used to merge angles before coverage measuring")]
	public AnimationCurve surrenderSectorCoverageFactor;
	[Tooltip("Not implemented")]
	public AnimationCurve surrenderAmmoProbability;
	[Tooltip("Not implemented")]
	public float surrenderDeadOfficerProbability = 0.1f;

	// Officer
	[Header("Officer settings")]
	[Range(0f, 1f)]
	public float lossesPerOfficerDieCheck;
	[Range(0f, 1f)]
	public float officerDamagedProbability;
	[Range(0f, 1f)]
	public float officerKilledProbability;

	/// <summary>
	/// Division officer settings follow the same pattern as the regiment officer set above: a
	/// losses value plus damaged and killed probabilities in 0..1.
	/// </summary>
	public float lossesPerDivisionOfficerDieCheck;
	[Range(0f, 1f)]
	public float divisionOfficerDamagedProbability;
	[Range(0f, 1f)]
	public float divisionOfficerKilledProbability;

	// protector
	[Header("Protector")]
	public float firePowerFactor = 50f;
	/// <summary>
	/// ally cover factor. 
	/// Unit covers ally if Dist(unit, ally) < unit.effectiveRange * UnitPreference.instance.allyCoverFactor
	/// </summary>
	[Tooltip("Ally cover factor. Unit covers ally if Dist(unit, ally) < unit.effectiveRange * UnitPreference.instance.allyCoverFactor")]
	public float allyCoverFactor = 0.6f;
	public float minDistFactor = 0.75f;

	// altitude
	[Header("Altitude settings")]
	public AnimationCurve altitudeAccuracyDependency;
	public AnimationCurve altitudeMoraleDependency;
	public AnimationCurve altitudeSpottingDependency;

	// division AI
	[Header("Division AI Setting")]
	public float divisionFrontlinePriority = 100f;
	public float divisionFronlineRadius = 1000f;
	public float divisionAttackPriority = 100f;
	public float divisionAttackRadius = 1000f;
	public float divisionResponsRadius = 300f;

	// skirmishers
	[Header("Skirmisher settings")]
	public float skirmishersThreatRangeOverride = 250f;
	public float skirmishersHaltDelay = 2f;
	public float skirmishersInvisibleTargetDelay = 10f;
	#endregion

	/// <summary>
	/// Each of the six kinds has its own appearance object, even though Awake gives General the
	/// cavalry animations and Skirmish the infantry animations. Any other kind throws.
	/// </summary>
	public AppearanceProperties AppearanceForKind(EUnitKind kind)
	{
		switch (kind)
		{
		case EUnitKind.Infantry:
			return this.infantry;
		case EUnitKind.Cavalry:
			return this.cavalry;
		case EUnitKind.Artillery:
			return this.artillery;
		case EUnitKind.General:
			return this.general;
		case EUnitKind.Skirmish:
			return this.skirmish;
		case EUnitKind.Supply:
			return this.supply;
		default:
			throw new Exception("Unknown kind: " + kind);
		}
	}

	protected override void Awake()
	{
		// The singleton base's Awake runs before any field here is filled.
		base.Awake();

		// Each modifier prefab must carry the named component; if it is missing, GetComponent
		// returns null and the properties read fails.
		this.specialModifiers = specialModifiersPrefab.GetComponent<SpecialModifiers>().properties;
		// Here the component itself is stored, while the special and fatigue modifiers keep only
		// their components' properties value.
		this.moraleThresholdModifiers = moraleThresholdModifiersPrefab.GetComponent<MoraleThresholdModifiers>();
		this.fatigueModifiers = fatigueModifiersPrefab.GetComponent<FatigueModifiers>().properties;

		// Mathf.Cos takes radians, hence the Deg2Rad factor. For example, 30 degrees gives about
		// 0.866.
		this.retreatPointLookupSectorCos = Mathf.Cos(retreatPointLookupSector * Mathf.Deg2Rad);

		AnimationsPack animations = unitAnimationsPrefab.GetComponent<AnimationsPack>();
		// The south and north sets come from one AnimationsPack. Generals reuse the cavalry sets
		// and skirmishers the infantry sets.
		InitAppearance(this.infantry, animations.south.infantry, animations.north.infantry);
		InitAppearance(this.artillery, animations.south.artillery, animations.north.artillery);
		InitAppearance(this.cavalry, animations.south.cavalry, animations.north.cavalry);
		InitAppearance(this.general, animations.south.cavalry, animations.north.cavalry);
		InitAppearance(this.skirmish, animations.south.infantry, animations.north.infantry);
		InitAppearance(this.supply, animations.south.supply, animations.north.supply);
		// The appearances are registered under text labels only after their animations have been
		// attached.
		LevelManager.objectsTracker.AddTrackedObject(this.infantry, "Infantry");
		LevelManager.objectsTracker.AddTrackedObject(this.artillery, "Artillery");
		LevelManager.objectsTracker.AddTrackedObject(this.cavalry, "Cavalry");
		LevelManager.objectsTracker.AddTrackedObject(this.general, "General");
		LevelManager.objectsTracker.AddTrackedObject(this.skirmish, "Skirmish");
		LevelManager.objectsTracker.AddTrackedObject(this.supply, "Supply");
	}

	/// <summary>
	/// A missing arc line material only logs an error, and the animations are still assigned.
	/// </summary>
	private void InitAppearance(AppearanceProperties props, AnimationsPack.EntityAnimations south, AnimationsPack.EntityAnimations north)
	{
		if (props.arcLineMaterial == null)
		{
			Debug.LogError("ArcLine material is not defined");
		}
		props.southAnimations = south;
		props.northAnimations = north;
	}

	#region Serializers
	/// <summary>
	/// Only regeneration shows in the inspector; the six activity curves are hidden but still saved
	/// and loaded with the scene.
	/// </summary>
	[Serializable]
	public struct FatigueStaminaBonus
	{
		public AnimationCurve regeneration;
		[HideInInspector]
		public AnimationCurve walking;
		[HideInInspector]
		public AnimationCurve running;
		[HideInInspector]
		public AnimationCurve charging;
		[HideInInspector]
		public AnimationCurve meleeCombat;
		[HideInInspector]
		public AnimationCurve shooting;
		[HideInInspector]
		public AnimationCurve reloading;
	}

	/// <summary>
	/// Four fatigue levels as fractions. Nothing here checks that their values are in order.
	/// </summary>
	[Serializable]
	public struct FatigueThreshold
	{
		[Range(0f, 1f)]
		public float fresh;
		[Range(0f, 1f)]
		public float warmedUp;
		[Range(0f, 1f)]
		public float tired;
		[Range(0f, 1f)]
		public float veryTired;
	}

	/// <summary>
	/// One curve per damage kind, plus regeneration.
	/// </summary>
	[Serializable]
	public struct MoraleMoraleBonus
	{
		public AnimationCurve regeneration;
		public AnimationCurve getArtilleryShellDamage;
		public AnimationCurve getArtillerySolidShotDamage;
		public AnimationCurve getArtilleryCanisterDamage;
		public AnimationCurve getMeleeDamage;
		public AnimationCurve getSmallArmsDamage;
	}

	/// <summary>
	/// Five morale levels from heroic to wavering, as 0..1 fractions whose order is left to the
	/// inspector values.
	/// </summary>
	[Serializable]
	public struct MoraleThreshold
	{
		[Range(0f, 1f)]
		public float heroic;
		[Range(0f, 1f)]
		public float eager;
		[Range(0f, 1f)]
		public float confident;
		[Range(0f, 1f)]
		public float steady;
		[Range(0f, 1f)]
		public float wavering;
	}
	#endregion
}
