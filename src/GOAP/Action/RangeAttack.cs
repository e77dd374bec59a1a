/*
 * Runs one pooled ranged volley. Create starts aiming and sets the volley length, and Process
 * waits until the unit is aimed. On the first aimed frame it picks the attack type, side, friendly
 * fire factor, base damage and collateral targets. Shoot then spreads that damage over the volley
 * in slices of dt. OnComplete stops the effects and, only if damage was set up, starts the reload
 * and charges firearms experience and ammunition for the fired fraction.
 */
using GOAP.Precondition;
using GOAP.Condition;
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.Action {
	public class RangeAttack : BaseAction<RangeAttack> {
		public struct CollateralRec {
			public UnitModel unit;
			public float damage;
		}

		UnitModel target;
		bool isFirstFrame;
		/// <summary>
		/// Reused across pooled uses. It is cleared in Create and again by CalcCollateralDamage.
		/// </summary>
		readonly List<CollateralRec> collateralUnits=new List<CollateralRec>();
		float leftVolleyDuration;
		float volleyDuration;

		float friendlyFireModifier = 1.0f;

		EAttackType attackType;
		EAttackSide attackSide;
		float rangeDmg;

		public static RangeAttack Create(UnitModel u, UnitModel t, IPrecondition p, ICondition c) {
			RangeAttack action=ObjectsPool<RangeAttack>.Allocate();
			action.InitAction (p, c, u);
			action.target=t;
			u.StartAiming ();
			action.isFirstFrame=true;
			action.collateralUnits.Clear ();

			// Example: 0.5 per alive dot with 20 dots gives a 10 second volley. Units at or below
			// steady morale scale it by a random factor between fireAtWillMin and fireAtWillMax.
			action.volleyDuration=action.unit.entProps.volleyDuration * action.unit.aliveDots;
			if ( action.unit.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.steady ) {
				float min=MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fireAtWillMin;
				float max=MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fireAtWillMax;
				action.volleyDuration *= RandomHelper.Range( min, max );
			}

			action.leftVolleyDuration=action.volleyDuration;

			u.shootCount++;

			return action;
		}

		public static float RangeDmg( UnitModel unit, UnitModel target ) {
			var rangeDmg=unit.ProjectileDamage*unit.weapon.cannonRequiredStaff;
			var randLow=unit.ProjectileRandLow;
			var randHi=unit.ProjectileRandHi;
			// The altitude difference is clamped to [-1, 1] before the curve. A positive result
			// raises the low bound; a negative one lowers the high bound, but not below 0. If low
			// ends above high, high is used. Example: low 0.8, high 1.2 and modifier 0.5 give low
			// 1.2 and a roll of 1.2.
			var zDifAddModifier=MonoBehaviourSingleton<UnitPreference>.instance.altitudeAccuracyDependency.Evaluate(Mathf.Clamp(unit.altitude-target.altitude,-1.0f,1.0f));
			if ( zDifAddModifier > 0.0f ) {
				randLow+=randLow*zDifAddModifier;
			} else {
				randHi+=randHi*zDifAddModifier;
				randHi=Mathf.Max(0.0f,randHi);
			}
			var damageRand=randLow <= randHi ? RandomHelper.Range(randLow,randHi) : randHi;

			var weaponCount=unit.WeaponCount;
			// Example: 100 weapons at 20 damage with a roll of 1.0 give 100*20*1.0/1000 = 2 before
			// the multipliers below.
			float dmg=weaponCount*rangeDmg*damageRand/1000.0f;

			dmg*=MonoBehaviourSingleton<UnitPreference>.instance.efficiencyDependency.Evaluate(unit.efficiency);
			dmg*=unit.Entity.damageDegradation.Evaluate(Mathf.Clamp01(unit.HP/unit.Entity.createSettings.hp.max));
			dmg *= unit.currentTerrainModifier.damage;
			dmg *= target.InputDamageModifier;

			if ( unit.kind == EUnitKind.Infantry ) {
				Fortification fortification=unit.Fortification;
				if ( fortification != null ) {
					dmg*=fortification.infantryShootFrequency;
				}
			}

			return dmg;
		}
			
		protected override float Process(float dt) {
			// Until flags[(int)EUnitState.Aimed] is set, this only aims and spends the frame.
			if ( !unit.flags[(int)EUnitState.Aimed] ) {
				unit.UpdateFireDirection(target.Position);
				return 0.0f;
			}

			// The attack setup runs once, on the first aimed frame.
			if (isFirstFrame) {
				if (unit.kind == EUnitKind.Artillery) {
					float distance = unit.Distance(target);
					float targetRange = unit.effectiveRange;

					// Distance bands scaled from effectiveRange: canister within the canister
					// modifier, shell within the shell modifier, and solid shot beyond that.
					if (distance <= targetRange * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.canisterShotEffectiveRangeModifier) {
						unit.shootType = EShootType.Canister;
					} else if (distance <= targetRange * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.shellShotEffectiveRangeModifier) {
						unit.shootType = EShootType.Shell;
					} else {
						unit.shootType = EShootType.SolidShot;
					}

					switch (unit.shootType) {
						case EShootType.Canister:
							attackType = EAttackType.ArtilleryCanister;
							break;
						case EShootType.SolidShot:
							attackType = EAttackType.ArtillerySolidShot;
							break;
						case EShootType.Shell:
							attackType = EAttackType.ArtilleryShell;
							break;
						default:
							throw new System.Exception("Unknown shoot type");
					}
				} else {
					// Cavalry and infantry shoot from small arms
					attackType = EAttackType.SmallArms;
				}

				attackSide = GetAttackSide(unit, target);

				unit.SetState(EUnitState.Shooting, true);

				friendlyFireModifier = MonoBehaviourSingleton<UnitManager>.instance.GetFriendlyFireModifier(unit, target);

				float friendlyFireHoldThreshold = RuntimeVars.playerSide != unit.side ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.aiFriendlyFireHoldThreshold
					: MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.friendlyFireHoldThreshold;
				// When the friendly fire risk is too high, the whole dt is returned and
				// isFirstFrame stays true. No damage is dealt, and OnComplete skips reload and
				// ammunition.
				if (friendlyFireModifier < friendlyFireHoldThreshold) {
					return dt;
				}

				rangeDmg = RangeDmg(unit, target);
				CalcCollateralDamage(unit, target, collateralUnits);
				rangeDmg*=MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.GetRangeDamageModifier( attackSide );

				isFirstFrame=false;
				unit.PlayShootingEffects(unit.Distance(target), volleyDuration, target, friendlyFireModifier);

				if ( target.flags[(int)EUnitState.Retreating] ) {
					target.AskToSurrender(unit);
				}
			}

			return Shoot(dt, friendlyFireModifier);
		}

		/// <summary>
		/// Artillery farther than artilleryAttackFlankDetectionThreshold always hits the front.
		/// Otherwise, target rect corners indexed from frontIndex and wrapped with &amp;3 are
		/// classified with GHelpers.ClassifyPoint against the attacker and target positions. Rear
		/// is checked first; moving cavalry then counts as front; right flank and left flank
		/// follow.
		/// </summary>
		public static EAttackSide GetAttackSide( UnitModel unit, UnitModel target ) {
			var targetRect=target.rect;
			var attackerPos=unit.PositionV2;
			var targetPos=target.PositionV2;

			if ( unit.kind == EUnitKind.Artillery ) {
				var minDist=MonoBehaviourSingleton<UnitPreference>.instance.artilleryAttackFlankDetectionThreshold;
				if ( (attackerPos-targetPos).sqrMagnitude > minDist*minDist ) {
					return EAttackSide.AttackedInFront;
				}
			}

			var point0=GHelpers.ClassifyPoint(targetRect.points[(targetRect.frontIndex+2)&3],attackerPos,targetPos);
			var point1=GHelpers.ClassifyPoint(targetRect.points[(targetRect.frontIndex+3)&3],attackerPos,targetPos);
			if ( point0 == GHelpers.ESide.SideRight && point1 == GHelpers.ESide.SideLeft ) {
				return EAttackSide.AttackedInRear;
			}

			if ( unit.Kind==EUnitKind.Cavalry && unit.IsMoving ) {
				return EAttackSide.AttackedInFront;
			}

			var point2=GHelpers.ClassifyPoint(targetRect.points[(targetRect.frontIndex+1)&3],attackerPos,targetPos);
			if ( point2 == GHelpers.ESide.SideRight ) {
				return EAttackSide.AttackedInFlankRight;
			}

			var point3=GHelpers.ClassifyPoint(targetRect.points[targetRect.frontIndex&3],attackerPos,targetPos);
			if ( point3 == GHelpers.ESide.SideLeft ) {
				return EAttackSide.AttackedInFlankLeft;
			}

			return EAttackSide.AttackedInFront;
		}

		public static void CalcCollateralDamage(UnitModel unit, UnitModel target, List<CollateralRec> collateralUnits) {
			collateralUnits.Clear();

			float collateralDistance=unit.weapon.collateralRadius;
			var neighbors=target.UnitsInRadius(collateralDistance);

			var count=0;
			// The neighbor list ends at a null entry, which stops the loop.
			for(;;) {
				var unitDist=neighbors[count++];
				if(unitDist == null ) {
					break;
				}
				if ( unitDist.unit == unit ||
					unitDist.unit.kind == EUnitKind.General ||
					unitDist.unit.kind == EUnitKind.Supply ||
					unitDist.unit.flags[(int)EUnitState.Surrendered]
				) {
					continue;
				}

				// A retreating neighbor is asked to surrender even if the distance check below
				// then skips it.
				if (unitDist.unit.flags[(int)EUnitState.Retreating]) {
					unitDist.unit.AskToSurrender(unit);
				}

				var localTargetPos=unit.transform.InverseTransformPoint(unitDist.unit.Position);
				// Units not ahead of the attacker by more than collateralMinDistanceThreshold
				// along its local forward axis take no collateral damage.
				if ( localTargetPos.z <= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.collateralMinDistanceThreshold ) {
					continue;
				}
				// Damage falls linearly with distance. Example: radius 50 and distance 10 give 0.8
				// times the collateral factor, times the neighbor's damage modifier and then the
				// friendly or enemy factor.
				var rec = new CollateralRec{
					unit = unitDist.unit,
					damage = (1.0f - unitDist.minDistance / collateralDistance) * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.attackFactorCollateral * unitDist.unit.InputDamageModifier
				};
				if (unitDist.unit.side == unit.side)
					rec.damage *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.collateralFactorFriendly;
				else
					rec.damage *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.collateralFactorEnemy;
				
				collateralUnits.Add(rec);
			}
		}

		float Shoot( float dt, float friendlyFireFactor ) {
			// Each call fires at most the remaining volley time. Example: a 10 second volley with
			// dt 0.1 deals 1% of rangeDmg before range and cover scaling. Once the volley runs
			// out, the unused part of dt is returned.
			float subDT = leftVolleyDuration<dt? leftVolleyDuration : dt; 

			float ratio=subDT/volleyDuration;
			var targetCover=target.cover;
			if ( unit.kind == EUnitKind.Artillery ) {
				// Artillery counts only half the target's cover.
				targetCover*=0.5f;
			}
			float dmg=rangeDmg*ratio*friendlyFireFactor;
			float dist=unit.MinDistance(target);
			dmg*=unit.weapon.damageDegradation.Evaluate(dist/unit.effectiveRange)*MonoBehaviourSingleton<UnitPreference>.instance.coverCurve.Evaluate(targetCover);

			if ( dmg > 0.0f ) {
				target.DoDamage(dmg, attackSide, attackType, unit);

				// Each collateral record's factor scales this slice's damage, so collateral damage
				// follows the volley's progress.
				for(int i = collateralUnits.Count,j=0; j < i; j++) {
					var unitDist = collateralUnits[j];
					var colDmg=unitDist.damage*dmg;
					unitDist.unit.DoCollateralDamage(colDmg, unit, attackType );
				}
			}

			leftVolleyDuration-=subDT;

			return dt-subDT;
		}

		protected override void OnComplete(bool isCanceled) {
			if(AdvicerManager.instance != null) {
				AdvicerManager.instance.PostAdvice("fire", unit.transform, unit.side);
			}
			unit.SetState(EUnitState.Shooting, false);
			unit.StopAiming();
			unit.StopAttackEffects();

			if (!isFirstFrame) {
				// Fraction of the volley left unfired. Example: 2.5 of 10 seconds left gives 0.25,
				// so experience and ammunition are charged for 0.75.
				float volleyRatio = leftVolleyDuration / volleyDuration;

				unit.StartReload(volleyRatio);
				unit.currentData.firearms += (1.0f - volleyRatio) / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.shootPerFirearms * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(unit.currentData.firearms) * (1.0f + unit.SkillData.experience);

				float shotAmmoSpent = (1.0f - volleyRatio) * unit.ammunitionFireCost;

				if (unit.kind == EUnitKind.Infantry) {
					Fortification fortification = unit.Fortification;
					if (fortification) {
						shotAmmoSpent *= fortification.infantryShootFrequency;
					}
				}

				unit.ammunitionCurrentCost -= shotAmmoSpent;
				// When the remaining ammunition falls below 20% of the total, the HUD notification
				// is sent.
				if (unit.ammunitionCurrentCost / unit.ammunitionTotalCost < 0.2f) {
					unit.SendBattleHudMessage("ShowAmmoNotification");
				}
			}

			base.OnComplete(isCanceled);
		}
	}
}
