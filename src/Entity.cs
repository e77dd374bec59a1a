/*
 * Holds inspector-set data for a kind of unit on a prefab component: spacing, health, morale and
 * fatigue impacts, weapons and sprites. Load fetches that component by name from Resources.
 * GetSize turns a dot count and a formation into a footprint through GetPlaceholdersResolution.
 * GetMinMaxWeaponData folds the available weapon templates into min/max ranges on first use and
 * caches the result. MaxHp and GetMeleeDamageModifier read EntityProperties, and player-side
 * infantry takes its maximum HP from the player's army capacity.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class Entity : MonoBehaviour
{
	#region Data
	public AnimationCurve officerCommandRequirements;
	public AnimationCurve damageDegradation;
	public AnimationCurve meleeDegradation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
	public Entity.SkillLevel[] skillTree;
	public EntityProperties properties;
	public AnimationCurve viewDependency;
	public float lineSpacing = 10f;
	public float columnSpacing = 5f;
	public int maxLineCount = 3;
	public float[] lineSpacingCorrection;
	public TerrainModifiers terrainModifiers;
	public Entity.FatigueImpacts fatigueImpacts;
	[Range(0f, 1f)]
	public float shutterHP = 0.35f;
	[Range(0f, 1f)]
	public float mandatoryShutterHP = 0.2f;
	[Range(0f, 1f)]
	public float shutterMorale = 0.1f;
	public Vector2 retreatMorale = new Vector2(0.01f, 0.1f);
	public float flankedNotificationMorale = 0.15f;
	public float officerDamagedEfficiencyBonus = -0.1f;
	public Entity.MoraleImpacts moraleImpacts;
	public RectTransform battleHud;
	public WeaponTemplate[] availableWeapons;
	public WeaponTemplate[] difficultyAdaptationWeapons;
	public float inputDamageModifier = 1f;
	public float inputMeleeDamageModifier = 1f;
	public Entity.CreateSettings createSettings;
	public Entity.RestoreSettings restoreSettings;
	public float spottingRange;
	public float stealthRange;
	public Entity.Sprites sprites;
	/// <summary>
	/// Filled on the first GetMinMaxWeaponData call and never rebuilt, so later edits to
	/// availableWeapons are not reflected.
	/// </summary>
	private Entity.MinMaxWeaponData minMaxWeaponData;
	#endregion

	#region Public functions
	/// <summary>
	/// It doesn't calculate real min/max weapon data, 
	/// it takes weapon characteristics 
	/// that have ranges in templates.
	/// (Firepower model works with Entity, not real units)
	/// </summary>
	/// <returns>Min/max weapon data of the entity</returns>
	public MinMaxWeaponData GetMinMaxWeaponData()
	{
		if (minMaxWeaponData == null)
		{
			// availableWeapons must hold at least one template, because an empty array throws
			// here. The first weapon seeds both ends of every range, and the loop then widens them
			// with every template, the first one included.
			minMaxWeaponData = new MinMaxWeaponData(this.availableWeapons[0]);
			for (int i = this.availableWeapons.Length - 1; i >= 0; --i)
			{
				minMaxWeaponData.AddWeapon(this.availableWeapons[i]);
			}
		}
		return minMaxWeaponData;
	}

	public static Entity Load(string name)
	{
		// The path is relative to a Resources folder, so "Foo" loads "Entity/Foo". The prefab must
		// carry an Entity component, or the returned value is null.
		GameObject gameObject = Resources.Load<GameObject>("Entity/" + name);
		if (gameObject == null)
		{
			throw new Exception("Entity " + name + " not found");
		}
		return gameObject.GetComponent<Entity>();
	}

	public Vector2 GetSize(EFormation formation, int dotsCount)
	{
		int num = 0;
		int num2 = 0;
		// num receives the column count and num2 the row count.
		this.GetPlaceholdersResolution(out num, out num2, dotsCount, formation);
		// Width is columns times column spacing, and depth is rows times line spacing plus
		// corrections. For example, 30 dots in Line with defaults give 3 rows and 10 columns, so
		// the size is 50 wide and 30 deep before corrections.
		float num3 = this.columnSpacing * (float)num;
		float num4 = this.lineSpacing * (float)num2;
		// Rows past the end of lineSpacingCorrection add nothing, but the array itself must not be
		// null.
		for (int i = 0; i < num2; i++)
		{
			if (i < this.lineSpacingCorrection.Length)
			{
				num4 += this.lineSpacingCorrection[i];
			}
		}
		return new Vector2(num3, num4);
	}

	public void GetPlaceholdersResolution(out int columns, out int rows, int dotsCount, EFormation formation)
	{
		switch (formation)
		{
		case EFormation.Line:
			// Line aims for about five columns per row and is capped at maxLineCount. For example,
			// 100 dots give sqrt(20)≈4.47, which rounds up to 5 rows, is cut to 3 by the default
			// cap, and leaves ceil(100/3)=34 columns.
			rows = Mathf.CeilToInt(Mathf.Sqrt((float)dotsCount / 5f));
			if (rows > this.maxLineCount)
			{
				rows = this.maxLineCount;
			}
			columns = Mathf.CeilToInt((float)dotsCount / (float)rows);
			break;
		case EFormation.RoadColumn:
			// RoadColumn aims for about two rows per column. For example, 8 dots give sqrt(16)=4
			// rows and 2 columns.
			rows = Mathf.CeilToInt(Mathf.Sqrt((float)dotsCount / 0.5f));
			columns = Mathf.CeilToInt((float)dotsCount / (float)rows);
			break;
		default:
			throw new Exception("Unknown formation " + formation);
		}
		// try to reduce placeholders number while it leaves enough space for each dot
		while ((rows - 1) * columns >= dotsCount)
		{
			// Drops rows that would stay empty. For example, 5 dots in RoadColumn give 4 rows and
			// 2 columns, and since 3*2=6 still fits 5 dots, one row is removed; 2*2=4 would not
			// fit, so the result is 3 by 2.
			--rows;
		}
	}
	#endregion

	#region Properties
	public float MaxHp
	{
		get
		{
			// Only player-side infantry reads the army capacity; every other side and kind uses
			// createSettings.hp.max.
			if (this.properties.side == RuntimeVars.playerSide)
			{
				if (this.properties.kind == EUnitKind.Infantry)
				{
					return PlayerController.instance.ArmyCapacity.infantryMaxHp;
				}
			}
			return this.createSettings.hp.max;
		}
	}
	#endregion
	
	#region Util Functions
	/// <summary>
	/// Maps the side a melee hit lands on to its factor in properties. Left and right flanks share
	/// one factor, and any other value throws.
	/// </summary>
	public float GetMeleeDamageModifier(EAttackSide impact)
	{
		switch (impact)
		{
			case EAttackSide.AttackedMelee:
				return properties.meleeAttackFactorDefault;
			case EAttackSide.AttackedInFlankLeft:
			case EAttackSide.AttackedInFlankRight:
				return properties.meleeAttackFactorFlanks;
			case EAttackSide.AttackedInFront:
				return properties.meleeAttackFactorFront;
			case EAttackSide.AttackedInRear:
				return properties.meleeAttackFactorRear;
			case EAttackSide.AttackedCollateral:
				return properties.meleeAttackFactorCollateral;
		}
		throw new Exception("unknown attack side " + impact);
	}
	#endregion

	#region Subclasses
	public class MinMaxWeaponData
	{
		public struct MinMax
		{
			public float min;
			public float max;
		}
		public MinMax baseReload;
		public MinMax effectiveRange;
		public MinMax effectiveRangeHint;
		public MinMax meleeDamage;
		public MinMax damage;

		/// <summary>
		/// Seeding both ends with the first weapon lets AddWeapon simply widen the ranges.
		/// </summary>
		public MinMaxWeaponData(WeaponTemplate initWeapon)
		{
			this.baseReload.min = this.baseReload.max = initWeapon.baseReload;
			this.effectiveRange.min = this.effectiveRange.max = initWeapon.effectiveRange;
			this.effectiveRangeHint.min = this.effectiveRangeHint.max = initWeapon.effeciveRangeHint;
			this.meleeDamage.min = this.meleeDamage.max = initWeapon.meleeDamage;
			this.damage.min = this.damage.max = initWeapon.damage;
		}

		public void AddWeapon(WeaponTemplate weapon)
		{
			// Each range is widened by an if/else pair, so max is checked only when the value did
			// not lower min. Reload max is stored with 5 added: for example, templates with reload
			// 20 and 30 give min 20 and max 35.
			if (this.baseReload.min > weapon.baseReload)
			{
				this.baseReload.min = weapon.baseReload;
			}
			else
				if (this.baseReload.max < weapon.baseReload + 5f)
				{
					this.baseReload.max = weapon.baseReload + 5f;
				}
			if (this.effectiveRange.min > weapon.effectiveRange)
			{
				this.effectiveRange.min = weapon.effectiveRange;
			}
			else
				if (this.effectiveRange.max < weapon.effectiveRange)
				{
					this.effectiveRange.max = weapon.effectiveRange;
				}
			if (this.effectiveRangeHint.min > weapon.effeciveRangeHint)
			{
				this.effectiveRangeHint.min = weapon.effeciveRangeHint;
			}
			else
				if (this.effectiveRangeHint.max < weapon.effeciveRangeHint)
				{
					this.effectiveRangeHint.max = weapon.effeciveRangeHint;
				}
			if (this.meleeDamage.min > weapon.meleeDamage)
			{
				this.meleeDamage.min = weapon.meleeDamage;
			}
			else
				if (this.meleeDamage.max < weapon.meleeDamage)
				{
					this.meleeDamage.max = weapon.meleeDamage;
				}
			if (this.damage.min > weapon.damage)
			{
				this.damage.min = weapon.damage;
			}
			else
				if (this.damage.max < weapon.damage)
				{
					this.damage.max = weapon.damage;
				}
		}
	}

	/// <summary>
	/// hp.max is what MaxHp returns for every unit except player-side infantry.
	/// </summary>
	[Serializable]
	public struct CreateSettings
	{
		public CreateHP hp;

		[Serializable]
		public struct CreateHP
		{
			public float min;
			public float max;
			public float def;
			public float adaptationMax;
		}
	}

	[Serializable]
	public struct FatigueImpacts
	{
		public float regeneration;
		public float walking;
		public float running;
		public float charging;
		public float meleeCombat;
		public float shooting;
		public float reloading;
	}

	[Serializable]
	public struct MoraleImpacts
	{
		public float regeneration;
		public float inflictedRangeDamage;
		public float inflictedMeleeDamage;
		public float getFrontDamage;
		public float getFlankDamage;
		public float getRearDamage;
		public float getCollateralDamage;
		[FormerlySerializedAs("getFrontDamage")]
		public float getOmniDirMeleeDamage;
		public float getArtilleryShellDamage;
		public float getArtillerySolidShotDamage;
		public float getArtilleryCanisterDamage;
		public float getSmallArmsDamage;
		public float getMeleeDamage;
	}

	[Serializable]
	public struct RestoreSettings
	{
		public AnimationCurve soldierCost;
	}

	[Serializable]
	public struct SkillLevel
	{
		public Skill.Template[] skills;
	}

	[Serializable]
	public struct Sprites
	{
		public Sprite normalContrl;
		public Sprite surrenderContrl;
		public Sprite kindBig;
		public Sprite hud;
		public Sprite carbineCavalry;
		public Sprite carbineCavalryBig;
	}
	#endregion
}

/// <summary>
/// Per-entity tuning that Entity reads through its properties field. side and kind decide MaxHp,
/// and the meleeAttackFactor fields are what GetMeleeDamageModifier returns.
/// </summary>
[Serializable]
public class EntityProperties
{
	public SpecialAbilities specialAbilities;
	public ESide side;
	public EUnitKind kind;
	public float responseRange;
	public RangeSettings rangeSettings;
	[Range(0f, 180f)]
	public float fireArcDegrees;
	public float rotationSpeedDegrees;
	[Header("Regiment visual properties")]
	public Vector2 regimentSize;
	public Vector2 secondaryRegimentSize;
	public float speed;
	public float moveReloadMultiplier;
	public Sound.EntitySoundEffects soundEffects;
	public float meleeBonusAgainstArtillery;
	public float coveringBonus;
	/// <summary>
	/// FormerlySerializedAs lets values saved under the capitalized names still load into these
	/// fields.
	/// </summary>
	[FormerlySerializedAs("WalkMaxDeceleration")]
	public float walkMaxDeceleration;
	[FormerlySerializedAs("RunMaxDeceleration")]
	public float runMaxDeceleration;
	[FormerlySerializedAs("ChargeMaxDeceleration")]
	public float chargeMaxDeceleration;
	public float staminaPenalty = 1f;
	public float playerEffectiveRangeFactor = 0.7f;
	[Range(0.1f, 1f)]
	public float responseRangeModifier = 0.7f;
	public Vector2 unmergerRectScale = Vector2.one;
	public Vector2 meleeRectScale = Vector2.one;
	public float roadColumnAutoSwitchDistance = 600f;
	public float formationRestoreDistance = 100f;
	public float runDistanceThreshold = 300f;
	public float runStateRestoreThreshold = 100f;
	public float volleyDuration = 0.001f;
	public float reinforcementThreatZoneMultiplier = 0.5f;
	public float fireDelayMax = 10f;
	public float meleeStopDistance = 20f;
	public float fortifyTime = 1f;
	public float playerAttackCancelDistance = 250f;
	public float reducedStealthDelay = 15f;
	public float shootStealthModifier = 0.5f;
	[Header("Charge")]
	public float chargeCoolDown = 300f;
	public float chargeMeleeModifier = 1.5f;
	public float chargeSpeedModifier = 4.5f;
	public float chargeDuration = 80f;
	public float chargeMoraleEffect = 0.9f;
	[FormerlySerializedAs("WalkSpeed"), Header("Sprite movement speed")]
	public float walkSpeed = 0.1f;
	[FormerlySerializedAs("RunSpeed")]
	public float runSpeed = 0.1f;
	[FormerlySerializedAs("ChargeSpeed")]
	public float chargeSpeed = 0.1f;
	[Header("Melee modifiers")]
	public float meleeModifiersDelay = 10f;
	/// <summary>
	/// With these defaults, front hits (2) and rear hits (2.15) outweigh flank, collateral and
	/// plain melee hits (1).
	/// </summary>
	public float meleeAttackFactorDefault = 1f;
	public float meleeAttackFactorFlanks = 1f;
	public float meleeAttackFactorFront = 2f;
	public float meleeAttackFactorRear = 2.15f;
	public float meleeAttackFactorCollateral = 1f;
}

/// <summary>
/// Paired X and Z values for each movement state, growing from 0.5/0.9 when idle to 2.5/9 in melee.
/// </summary>
[Serializable]
public class RandomProperties
{
	public float idleX = 0.5f;
	public float idleZ = 0.9f;
	public float movingX = 0.7f;
	public float movingZ = 1f;
	public float runningX = 0.9f;
	public float runningZ = 1.3f;
	public float retreatingX = 1.1f;
	public float retreatingZ = 2f;
	public float meleeX = 2.5f;
	public float meleeZ = 9f;
}

/// <summary>
/// As a MonoBehaviour, this is held in EntityProperties as a component reference and is not
/// embedded in its serialized data.
/// </summary>
public class RangeSettings : MonoBehaviour
{
	public float responseRange = 300f;
	public float threatRangeModifier = 0.5f;
	public float attackResponseRangeModifier = 0.7f;
	public float fallbackRangeModifier = 0.5f;
	public float chargeRangeModifier = 0.5f;
	public float aiRangeModifier = 1.5f;
}
