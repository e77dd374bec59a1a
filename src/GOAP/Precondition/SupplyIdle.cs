/*
 * Decides what an idle supply unit does next. Unmerging comes first, for AI units or when player
 * unmerge is enabled. Next, if enemies are in its threat area, the threat timer has lapsed and the
 * unit is not protected, it runs along an evasion path with Oblique and Fallback set. Last, an AI
 * supply unit whose relocation timer has lapsed searches for a target point and moves there. Each
 * timer is pushed forward by a delay times a factor between 0.8 and 1.4, or 1.1 when randomness is
 * off.
 */
using UnityEngine;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;

namespace GOAP.Precondition
{
    public class SupplyIdle : ObjectsPool<SupplyIdle>, IPrecondition
    {
        SupplyModel supply;

        public SupplyIdle()
        {
        }

        public static SupplyIdle Create(SupplyModel u)
        {
            var p = ObjectsPool<SupplyIdle>.Allocate();
            p.supply = u;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                if (supply.IsUnderAIControl || MonoBehaviourSingleton<UnitPreference>.instance.enablePlayerUnmerge)
                {
                    var mergeAction = supply.UnmergeAction();
                    if (mergeAction != null)
                    {
                        return mergeAction;
                    }
                }

                bool hasUnits = supply.HasUnitsInArea(ERange.InThreatArea, true);
                // lastThreatTime advances only when an evasion starts, so a protected supply unit
                // rechecks this branch on every read.
                if (hasUnits && supply.lastThreatTime <= RuntimeVars.time)
                {
                    bool protect = supply.IsProtected;
                    if (!protect)
                    {
                        var condition = MoveThreatAreaOrMapBorders.Create(supply);
                        supply.SetState(EUnitState.Oblique, true);
                        var target = EvasionPath.Create(supply);
                        supply.SetState(EUnitState.Fallback, true);
                        // Example: a threatSupplyDelay of 10 with randomness off allows the next
                        // evasion at now plus 11.
                        supply.lastThreatTime = RuntimeVars.time + MonoBehaviourSingleton<UnitPreference>.instance.threatSupplyDelay 
                                                                  * (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom
                                                                     ? RandomHelper.Range(0.8f, 1.4f)
                                                                     : 1.1f);
                        var action = Move.Create(supply, target, OnSupplyThreatMoveFinished, condition, null, false, EMovementMode.Run, EFormation.Default);
                        return action;
                    }
                }

                if (supply.IsUnderAIControl && supply.lastThreatRelocationTime <= RuntimeVars.time)
                {
                    var delayModifier = MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom
                                              ? RandomHelper.Range(0.8f, 1.4f)
                                              : 1.1f;
                    // The timer advances before the search, so a failed search still waits a full
                    // delay before the next try.
                    supply.lastThreatRelocationTime = RuntimeVars.time + supply.aiData.commander.Settings.supplyDelayToMove * delayModifier;
                    Vector3 targetPoint;
                    // The stricter argument, 1 minus supplyMinScoreThreshold, is tried first, with
                    // 0 as the fallback.
                    if (MonoBehaviourSingleton<UnitManager>.instance.TryGetTargetForSupply(supply, 1f - MonoBehaviourSingleton<UnitPreference>.instance.supplyMinScoreThreshold, out targetPoint)
                        || MonoBehaviourSingleton<UnitManager>.instance.TryGetTargetForSupply(supply, 0f, out targetPoint))
                    {
                        var condition = SupplyMoveCondition.Create(supply, targetPoint);
                        // If the condition already holds at the chosen point, it is released and
                        // the method falls through to null.
                        if (!condition.IsComplete())
                        {
                            var target = Target.NavMeshPath.Create(supply, targetPoint, supply.dir);
                            // isSupplyTargetActive stays true until OnSupplyMoveFinished clears it
                            // on either finish or cancel.
                            supply.isSupplyTargetActive = true;
                            var action = Move.Create(supply, target, OnSupplyMoveFinished, condition, null, false, EMovementMode.Default, EFormation.Default);
                            return action;
                        }

                        condition.Release();
                    }
                }

                return null;
            }
        }

        private void OnSupplyMoveFinished(UnitModel u, bool isCanceled)
        {
            supply.isSupplyTargetActive = false;
        }

        private void OnSupplyThreatMoveFinished(UnitModel u, bool isCanceled)
        {
            // Clears the flags set before the evasion and resets rotation and surround tracking on
            // the unit.
            u.SetState(EUnitState.Fallback, false);
            u.SetState(EUnitState.Oblique, false);

            u.lastRotationIndex = -1;
            u.lastRotationIndex = -1;
            u.lastSurroundedTimeUpdate = 0;
        }
    }
}
