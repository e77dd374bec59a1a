/*
 * Precondition that keeps a unit at its stored initial position and facing. Enemies in melee range
 * switch it to melee and range attack, a valid target is fired at or turned toward, and otherwise
 * the unit walks or rotates back to initialPos and initialDir. Each branch returns at once, so
 * earlier checks take priority.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class HoldPlaceholderIdle : ObjectsPool<HoldPlaceholderIdle>, IPrecondition {

        private UnitModel unit;

        public HoldPlaceholderIdle() : base() {
        }

        public static HoldPlaceholderIdle Create(UnitModel u) {
            HoldPlaceholderIdle instance = ObjectsPool<HoldPlaceholderIdle>.Allocate();

            instance.unit = u;

            return instance;
        }

        public IAction NextAction {
            get {
                // A null first entry is read as no enemy in melee range; artillery skips this
                // branch.
                Neighbor[] captiveUnits = unit.EnemiesInArea(ERange.InMeleeAttackArea);
                if (captiveUnits[0] != null && unit.kind != EUnitKind.Artillery) {
                    return MeleeAndRangeAttack.Create(unit);
                }

                unit.UpdateTarget();
                UnitModel target = unit.Target;

                if (target != null && !target.flags[(int)EUnitState.Surrendered] &&
                    target.kind != EUnitKind.Supply) {

                    bool isInRangeAttackSector = unit.InArea(target, ERange.InRangeAttackSector);
                    bool isInRangeAttackArea = unit.InArea(target, ERange.InRangeAttackArea);

                    if (isInRangeAttackSector) {
                        // Unlike Idle.AttackTarget, Reloaded is part of this test and limbering is
                        // not stopped.
                        if (isInRangeAttackArea &&
                            unit.flags[(int)EUnitState.Reloaded] &&
                            !unit.IsBlockedFriendlyFire(target)) {

                            if (unit.kind != EUnitKind.Skirmish || unit.State(EUnitState.VisibleToEnemy)) {
                                return unit.RangeAttackAction(target);
                            }
                        }
                    }


                    // Rotate
                    if (isInRangeAttackArea && !isInRangeAttackSector) {
                        // Player units with fire-at-move set are not turned, while AI units always
                        // are; a condition that is already complete is released without a move.
                        if (!unit.flags[(int)EUnitState.IsFireAtMove] || unit.IsUnderAIControl) {
                            var condition = IdleRotateToEnemyCancel.Create(unit, target, checkAttackRegion: true);
                            if (!condition.IsComplete()) {
                                var targetDir = UnitDirection.Create(unit, target);
                                return Move.Create(unit, targetDir, OnRotationFinished, condition, null);
                            } else {
                                condition.Release();
                            }
                        }
                    }
                }

                // Drift is measured on the converted 2D offset. A squared length above 0.1, about
                // 0.32 units, counts as having moved.
                Vector2 initialDelta = (unit.Position - unit.initialPos).ConvertPos();
                float initialDeltaSqrMag = initialDelta.sqrMagnitude;

                bool needsToUpdateHoldPosition = initialDeltaSqrMag > 0.1f;
                // Facing alone is corrected only when no units are in spotting or attack range;
                // for unit-length directions, a dot product below 0.99 means a turn of roughly 8
                // degrees.
                if (!needsToUpdateHoldPosition && !unit.HasUnitsInArea(ERange.InSpottingArea, true) && !unit.HasUnitsInArea(ERange.InRangeAttackArea, true)) {
                    float dot = Vector3.Dot(unit.dir, unit.initialDir);
                    if (dot < 0.99f) {
                        needsToUpdateHoldPosition = true;
                    }
                }

                if (needsToUpdateHoldPosition) {
                    ITarget targetHoldPosition;

                    // Any nonzero drift takes a path back to initialPos, even drift under the 0.1
                    // limit when only the facing triggered the update; zero drift only rotates.
                    if (initialDeltaSqrMag > 0) {
                        targetHoldPosition = Target.NavMeshPath.Create(unit, unit.initialPos, unit.initialDir);
                    } else {
                        targetHoldPosition = UnitDirection.Create(unit, unit.initialDir);
                    }

                    HoldPlaceholderCondition conditionHoldPlaceholder = HoldPlaceholderCondition.Create(unit);
                    UnitsCollisionWithFire collisionWithFire = UnitsCollisionWithFire.Create(unit);

                    return Move.Create(unit, targetHoldPosition, null, conditionHoldPlaceholder, collisionWithFire);
                }

                return null;
            }
        }

        /// <summary>
        /// Marks the collider dirty however the rotation ends.
        /// </summary>
        private void OnRotationFinished(UnitModel u, bool isCanceled) {
            u.isColliderDirty = true;
        }

    }
}
