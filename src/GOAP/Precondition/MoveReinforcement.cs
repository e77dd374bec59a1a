/*
 * Precondition that moves a reinforcement unit to a given point and facing. On arrival it sets
 * line formation inside the bounds, or queues a kill action and returns a dummy action outside
 * them. On the way it halts when enemies come near inside the field, and otherwise moves along a
 * nav mesh path, allowing border crossing where the route leaves the field.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class MoveReinforcement : ObjectsPool<MoveReinforcement>, IPrecondition {

        private UnitModel unit;

        private Vector2 targetPosition;
        private Vector2 targetDirection;
        private EMovementMode movementMode;

        private bool isTargetOutside;

        public MoveReinforcement() : base() {
        }

        public static MoveReinforcement Create(UnitModel u, Vector2 targetPosition, float targetRotation, EMovementMode movementMode) {
            MoveReinforcement instance = ObjectsPool<MoveReinforcement>.Allocate();

            instance.unit = u;

            instance.targetPosition = targetPosition;

            // The rotation in degrees becomes a direction with x = sin and y = cos, so 0 degrees
            // points along +y and 90 degrees along +x.
            targetRotation *= Mathf.Deg2Rad;
            instance.targetDirection = new Vector2(Mathf.Sin(targetRotation), Mathf.Cos(targetRotation));

            instance.movementMode = movementMode;

            // Whether the destination lies outside the field is fixed at creation and later
            // chooses the move condition.
            instance.isTargetOutside = !TerrainController.instance.InGameFieldBounds(targetPosition);

            return instance;
        }

        public IAction NextAction {
            get {
                // Arrival requires a squared distance below Mathf.Epsilon, which in effect means
                // an exact match.
                if (unit.SqrDistance(targetPosition) < Mathf.Epsilon) {
                    if (unit.InBounds) {
                        unit.Formation = EFormation.Line;
                        return null;
                    }
                    // Outside the bounds the unit is removed through a queued KillUnit action, and
                    // a dummy action is returned in place of a move.
                    MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(PlannerAction.KillUnit.Create(unit));

                    return DummyAction.Create(unit, null, null, false, true);
                }

                if (unit.InBounds) {
                    // Generals and Supply units react to anything in spotting range, and other
                    // units only to the threat area; finding units there ends the approach with
                    // line formation.
                    ERange areaFlags = unit.kind == EUnitKind.General || unit.kind == EUnitKind.Supply ? ERange.InSpottingArea : ERange.InThreatArea;

                    if (unit.HasUnitsInArea(areaFlags, true)) {
                        unit.Formation = EFormation.Line;
                        return null;
                    }

                    // Player units not under AI control are unlocked once they are inside the
                    // field.
                    if (unit.side == RuntimeVars.playerSide &&
                        !unit.IsUnderAIControl) {
                        unit.Locked = false;
                    }

                    if (isTargetOutside) {
                        unit.SetState(EUnitState.CanCrossBorder, true);

                        var condition = ReinforcementMoveOutOfFieldCancel.Create(unit, areaFlags);
                        var target = Target.NavMeshPath.Create(unit, targetPosition.ConvertPos(), targetDirection.ConvertPos());

                        return Move.Create(unit, target, null, condition, null, false, movementMode, EFormation.Default);
                    } else {
                        unit.SetState(EUnitState.CanCrossBorder, false);

                        var condition = EnemyEnterArea.Create(unit, areaFlags, false);
                        var target = Target.NavMeshPath.Create(unit, targetPosition.ConvertPos(), targetDirection.ConvertPos());

                        return Move.Create(unit, target, null, condition, null, false, movementMode, EFormation.Default);
                    }
                } else {
                    // A unit still outside the field may cross the border, and its move ends under
                    // an InBoundsValue condition created for true.
                    unit.SetState(EUnitState.CanCrossBorder, true);

                    var condition = InBoundsValue.Create(unit, true);
                    var target = Target.NavMeshPath.Create(unit, targetPosition.ConvertPos(), targetDirection.ConvertPos());

                    return Move.Create(unit, target, null, condition, null, false, movementMode, EFormation.Default);
                }
            }
        }

        public override void Release() {
            this.unit = null;

            base.Release();
        }

    }
}
