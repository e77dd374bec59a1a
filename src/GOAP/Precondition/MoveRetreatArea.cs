/*
 * Precondition that walks a unit to the retreat area and off the map. Inside the field it follows
 * an avoidance path toward the area target; outside, it jumps out of bounds, locks itself and
 * heads for the stored target. On arrival it flags the unit and queues a KillUnit action. Release
 * cancels the retreat-area order before dropping the unit.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class MoveRetreatArea : ObjectsPool<MoveRetreatArea>, IPrecondition{

        private UnitModel model;

        private Vector3 targetPosition;
        /// <summary>
        /// A scratch buffer of five corners reused for every path; AvoidPath returns how many
        /// entries it filled.
        /// </summary>
        private Vector3[] pathCorners = new Vector3[5];

        public MoveRetreatArea() : base() {
        }

        public static MoveRetreatArea Create(UnitModel u, Vector3 targetPosition) {
            MoveRetreatArea instance = ObjectsPool<MoveRetreatArea>.Allocate();

            instance.model = u;

            instance.targetPosition = targetPosition;

            return instance;
        }

        public IAction NextAction {
            get {
                // Arrival is checked against targetPosition, which each in-bounds query overwrites
                // with the current retreat-area target.
                if (model.SqrDistance(targetPosition) < Mathf.Epsilon) {
                    model.isMovedToRetreatArea = true;
                    MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(PlannerAction.KillUnit.Create(model));
                    return null;
                }

                if (model.InBounds) {
                    model.SetState(EUnitState.CanCrossBorder, true);
                    
                    var condition = MoveRetreatAreaInBoundsMove.Create(model);
                    targetPosition = MonoBehaviourSingleton<TerrainModifiersManager>.instance.RetreatAreaTarget(model);
                    int pathCornersCount = UnitUtil.AvoidPath(model, pathCorners, targetPosition);
                    var target = Target.NavMeshPath.Create(model, pathCorners, pathCornersCount);
                    
                    return Move.Create(model, target, null, condition, null, false, EMovementMode.Walk, model.formation);
                } else {
                    model.SetState(EUnitState.CanCrossBorder, false);

                    model.JumpOutsideBounds();

                    model.Locked = true;

                    // The outside path is built straight to the stored target, and the move gets
                    // no condition and no collision check.
                    var target = Target.NavMeshPath.Create(model, targetPosition, 0);

                    return Move.Create(model, target, null, null, null, false, EMovementMode.Walk, model.formation);
                }
            }
        }

        public override void Release() {
            BattleController.instance.Actions.MoveToRetreatAreaCancel(model);

            this.model = null;

            base.Release();
        }

    }
}
