/*
 * Runs one unit's fire cycle as an action with finished, aiming and shooting states. Create sets
 * the volley length. While the unit is reloaded, Process picks the first enemy in melee range and
 * aims for a random delay; Shoot then spreads the volley's damage over its duration.
 * AbortRangeAttack ends aiming or shooting, and after shooting it starts the reload and books
 * experience and ammunition for the part fired. OnComplete calls it, so no state is left behind.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.Action {
	public class MeleeAndRangeAttack : BaseAction<MeleeAndRangeAttack> {
		enum ERangeAttackState {
			Finished,
			Aiming,
			Shooting,
		}

		ERangeAttackState rangeAttackState;
		float leftVolleyDuration;
		float volleyDuration;
		float rangeAttackAimDelay;
		UnitModel rangeAttackTarget;
		EAttackType attackType;
		EAttackSide attackSide;
		float rangeAttackDmg;
		readonly List<RangeAttack.CollateralRec> rangeAttackCollateralUnits = new List<RangeAttack.CollateralRec>();


		public MeleeAndRangeAttack() { }
		public static MeleeAndRangeAttack Create(UnitModel u) {
			MeleeAndRangeAttack action = Allocate();
			action.InitAction(null, Condition.MeleeAndRangeAttackInterruption.Create(u), u);
			action.rangeAttackState = ERangeAttackState.Finished;

			// Volley length scales with living dots. At steady morale or lower, it is also
			// multiplied by a random fire-at-will factor: 0.5 s times 20 dots gives 10 s, and a
			// factor of 1.2 makes that 12 s.
			action.volleyDuration = action.unit.entProps.volleyDuration * action.unit.aliveDots;
			if(action.unit.morale <= UnitPreference.instance.moraleThreshold.steady) {
				float min = UnitPreference.instance.specialModifiers.fireAtWillMin;
				float max = UnitPreference.instance.specialModifiers.fireAtWillMax;
				action.volleyDuration *= RandomHelper.Range(min, max);
			}
			action.leftVolleyDuration = action.volleyDuration;

			return action;
		}

		protected override float Process(float dt) {
			Neighbor[] units = unit.EnemiesInArea(ERange.InMeleeAttackArea);
			bool hasMeleeTarget = units[0] != null;

			if(unit.State(EUnitState.Reloaded)) {
				if(unit.aliveDots == unit.meleeDotsCount) {
					AbortRangeAttack();
					return 0.0f;
				}

				switch(rangeAttackState) {
					case ERangeAttackState.Aiming:
						if(!rangeAttackTarget.IsValid
						|| !rangeAttackTarget.State(EUnitState.VisibleToEnemy)
						|| !unit.InArea(rangeAttackTarget, ERange.InRangeAttackArea)) {
							AbortRangeAttack();
						}
						break;
					case ERangeAttackState.Shooting:
						if(!rangeAttackTarget.IsValid) {
							AbortRangeAttack();
						}
						break;
				}

				if(rangeAttackState == ERangeAttackState.Finished) {
					if(!hasMeleeTarget) {
						// With no target and nothing in progress, all of dt is returned unused.
						return dt;
					}
					unit.StartAiming();
					rangeAttackState = ERangeAttackState.Aiming;
					rangeAttackAimDelay = unit.entProps.fireDelayMax
						* (PlayerPreferences.instance.enableRandom ? UnityEngine.Random.Range(0.25f, 1.0f) : 0.625f);
					rangeAttackTarget = units[0].unit;
				}

				if(rangeAttackState == ERangeAttackState.Aiming) {
					unit.UpdateFireDirection(rangeAttackTarget.Position);
					rangeAttackAimDelay -= dt;
					if(rangeAttackAimDelay >= 0) {
						return 0.0f;
					}

					// Overshoot carries into shooting: a 0.03 s delay and a 0.05 s step leave 0.02
					// s for Shoot in the same step.
					dt = -rangeAttackAimDelay;
					InitShoot();
				}

				if(rangeAttackState == ERangeAttackState.Shooting) {
					dt = Shoot(dt);
					// Leftover time is handed back only when the volley has ended and no melee
					// target remains; otherwise the step counts as used.
					if(dt > 0.0f && !hasMeleeTarget) {
						return dt;
					}
				}
			}
			return 0.0f;
		}
		void InitShoot() {
			unit.StopAiming();
			unit.SetState(EUnitState.Shooting, true);
			rangeAttackState = ERangeAttackState.Shooting;
			leftVolleyDuration = volleyDuration;

			float dist = unit.Distance(rangeAttackTarget);
			if(unit.kind == EUnitKind.Artillery) {
				float range = unit.effectiveRange;
				// Canister is tested first, then shell, then solid shot. With range 1000 and
				// modifiers 0.3 and 0.7, a target at 500 gets Shell.
				if(dist <= range * UnitPreference.instance.specialModifiers.canisterShotEffectiveRangeModifier) {
					unit.shootType = EShootType.Canister;
				} else if(dist <= range * UnitPreference.instance.specialModifiers.shellShotEffectiveRangeModifier) {
					unit.shootType = EShootType.Shell;
				} else {
					unit.shootType = EShootType.SolidShot;
				}
				switch(unit.shootType) {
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
				attackType = EAttackType.SmallArms;
			}

			attackSide = RangeAttack.GetAttackSide(unit, rangeAttackTarget);
			// Base damage and attack side are fixed once per volley; Shoot only scales them each
			// step.
			rangeAttackDmg = RangeAttack.RangeDmg(unit, rangeAttackTarget);
			rangeAttackDmg *= UnitPreference.instance.specialModifiers.GetRangeDamageModifier(attackSide);

			RangeAttack.CalcCollateralDamage(unit, rangeAttackTarget, rangeAttackCollateralUnits);
			unit.PlayShootingEffects(dist, volleyDuration, rangeAttackTarget, 1.0f);
		}
		float Shoot(float dt) {
			// Each step deals the share of the volley it covers, further scaled by the distance
			// and cover curves. For a 10 s volley, a 0.1 s step deals 1 percent before the curves.
			float tdt = leftVolleyDuration < dt ? leftVolleyDuration : dt;
			float dmgProgress = tdt / volleyDuration;
			float dist = unit.MinDistance(rangeAttackTarget);
			float dmg = rangeAttackDmg * dmgProgress
				* unit.weapon.damageDegradation.Evaluate(dist / unit.effectiveRange)
				* UnitPreference.instance.coverCurve.Evaluate(rangeAttackTarget.cover);

			// A surrendered target ends the volley, and the whole step is returned unused.
			if(rangeAttackTarget.flags[(int)EUnitState.Surrendered]) {
				AbortRangeAttack();
				return dt;
			}

			if(dmg > 0.0f) {
				rangeAttackTarget.DoDamage(dmg, attackSide, attackType, unit);

				int targetsCount = rangeAttackCollateralUnits.Count;
				for(int i = 0, imax = targetsCount; i < imax; ++i) {
					RangeAttack.CollateralRec unitDmgModifierRec = rangeAttackCollateralUnits[i];
					UnitModel collateralUnit = unitDmgModifierRec.unit;
					if(collateralUnit.flags[(int)EUnitState.Surrendered]) {
						continue;
					}

					// Each collateral unit takes its recorded fraction of this step's damage;
					// surrendered units are skipped.
					float damage = unitDmgModifierRec.damage * dmg;
					collateralUnit.DoCollateralDamage(damage, unit, attackType);
				}
			}

			leftVolleyDuration -= tdt;
			if(leftVolleyDuration <= 0) {
				AbortRangeAttack();
			}

			return dt - tdt;
		}
		void AbortRangeAttack() {
			switch(rangeAttackState) {
				case ERangeAttackState.Aiming:
					unit.StopAiming();
					break;
				case ERangeAttackState.Shooting:
					unit.SetState(EUnitState.Shooting, false);
					// progress is the unfired fraction. With 4 s left of 10, 0.4 goes to
					// StartReload, while 0.6 of the fire cost is charged and counted toward the
					// firearms stat.
					float progress = leftVolleyDuration / volleyDuration;
					unit.StartReload(progress);
					{
						ref BaseUnitData currData = ref unit.currentData;
						currData.firearms += (1.0f - progress) / UnitPreference.instance.unitStat.shootPerFirearms * UnitPreference.instance.unitStat.progressMultiplier.Evaluate(unit.currentData.firearms) * (1.0f + unit.SkillData.experience);
						unit.ammunitionCurrentCost = unit.ammunitionCurrentCost - (1.0f - progress) * unit.ammunitionFireCost;
						// The ammunition notice is sent when less than 20 percent of the total
						// remains.
						if((unit.ammunitionCurrentCost / unit.ammunitionTotalCost) < 0.2f) {
							unit.SendBattleHudMessage("ShowAmmoNotification");
						}
					}
					break;
			}
			rangeAttackState = ERangeAttackState.Finished;
		}
		protected override void OnComplete(bool isCanceled) {
			AbortRangeAttack();
			base.OnComplete(isCanceled);
		}
	}
}
