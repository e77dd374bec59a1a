/*
 * Precondition that drives a general's idle behavior in priority order: an unmerge action when
 * allowed, an evasion move away from threats when unprotected, and, for AI generals, a relocation
 * toward a friendly unit of the same corps. Two timestamps on the general, lastThreatTime and
 * lastThreatRelocationTime, space out the evasion and relocation moves. The evasion move sets the
 * Oblique and Fallback states, and its finish callback clears them.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class GeneralIdle : ObjectsPool<GeneralIdle>, IPrecondition {

        private GeneralModel general;

        public GeneralIdle() : base() {
        }

        public static GeneralIdle Create(GeneralModel u) {
            GeneralIdle instance = ObjectsPool<GeneralIdle>.Allocate();

            instance.general = u;

            return instance;
        }

        public IAction NextAction {
            get {
                bool hasThreat = general.HasUnitsInArea(ERange.InThreatArea, true);

                // Unmerging is tried for AI generals, and for player generals too when player
                // unmerge is enabled.
                if (general.IsUnderAIControl || MonoBehaviourSingleton<UnitPreference>.instance.enablePlayerUnmerge) {
                    IAction unmergeAction = general.UnmergeAction();
                    if (unmergeAction != null) {
                        return unmergeAction;
                    }
                }

                // Evasion needs a threat in the threat area and the stored delay from the last
                // evasion to have passed.
                if (hasThreat && general.lastThreatTime <= RuntimeVars.time) {
                    bool isProtected = general.IsProtected;

                    if (!isProtected) {
                        var condition = MoveThreatAreaOrMapBorders.Create(general);

                        general.SetState(EUnitState.Oblique, true);

                        var target = EvasionPath.Create(general);

                        general.SetState(EUnitState.Fallback, true);
                        // The next evasion waits threatGeneralDelay times a random factor from 0.8
                        // to 1.4, or times 1.1 when randomness is off; for example, a delay of 10
                        // gives 11.
                        general.lastThreatTime = RuntimeVars.time + MonoBehaviourSingleton<UnitPreference>.instance.threatGeneralDelay * (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(0.8f, 1.4f) : 1.1f);

                        // A Fallback precondition for the general goes into the move as well, and
                        // OnGeneralThreatMoveFinished clears Fallback and Oblique whether the move
                        // finished or was canceled.
                        return Move.Create(general, target, OnGeneralThreatMoveFinished, condition, Fallback.Create(general));
                    }
                }

                if (general.IsUnderAIControl && general.lastThreatRelocationTime <= RuntimeVars.time) {
                    float chosenPriority = float.MaxValue;
                    UnitModel chosenUnit = null;

                    var corps = general.Corps;
                    for (int i = 0 ; i < MonoBehaviourSingleton<UnitManager>.instance.unitsCount ; ++i) {
                        UnitModel unit = MonoBehaviourSingleton<UnitManager>.instance.units[i];

                        if (unit.id == general.id) {
                            continue;
                        }

                        // Candidates must share the general's corps and side and must not have the
                        // Retreating flag.
                        if (unit.Corps == corps &&
                            unit.side == general.side &&
                            !unit.flags[(int)EUnitState.Retreating]) {

                            // The lowest value wins: morale times 1000 times squared distance. For
                            // example, morale 0.5 at distance 10 gives 0.5 * 1000 * 100 = 50000.
                            // Skirmishers and artillery are then scaled by the commander's
                            // modifier.
                            float priority = unit.morale * 1000 * unit.SqrDistance(general);
                            if (unit.kind == EUnitKind.Skirmish || unit.kind == EUnitKind.Artillery) {
								priority *= general.aiData.commander.Settings.artillerySkirmishersGeneralPriorityModifier;
                            }

                            if (priority < chosenPriority) {
                                chosenPriority = priority;
                                chosenUnit = unit;
                            }
                        }
                    }

                    if (chosenUnit != null) {
                        // The pick is dropped if it is invalid, on another side, or has enemies on
                        // the path to it; the unit manager then supplies its own best nearest
                        // unit.
                        if (!chosenUnit.IsValid || chosenUnit.side != general.side || UnitUtil.HasEnemiesOnPathToTarget(general, chosenUnit)) {
                            chosenUnit = null;
                        }
                    }

                    if (chosenUnit == null) {
                        chosenUnit = MonoBehaviourSingleton<UnitManager>.instance.BestNearestForGeneral(general);
                    }

                    // The general moves only when farther than generalZOffset plus 10. For
                    // example, an offset of 15 gives a limit of 25, compared squared as 625.
                    float maxDistance = general.aiData.commander.Settings.generalZOffset + 10;

                    if (chosenUnit != null && general.SqrDistance(chosenUnit) > maxDistance * maxDistance) {
						general.lastThreatRelocationTime = RuntimeVars.time + general.aiData.commander.Settings.generalDelayToMove * (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(0.8f, 1.4f) : 1.1f);
                        var condition = GeneralCondition.Create(general, chosenUnit);

                        // A condition that is already complete is released at once, because no
                        // move is built to carry it.
                        if (!condition.IsComplete()) {
                            var target = Unit.Create(general, chosenUnit, general.aiData.commander.Settings.generalZOffset);
                            return Move.Create(general, target, null, condition, null);
                        } else {
                            condition.Release();
                        }
                    }
                }

                return null;
            }
        }

        private void OnGeneralThreatMoveFinished(UnitModel u, bool isCanceled) {
            u.SetState(EUnitState.Fallback, false);
            u.SetState(EUnitState.Oblique, false);
        }

        private void OnGeneralRetreatMoveFinished(UnitModel u, bool isCanceled) {
            u.SetState(EUnitState.Retreating, false);
            u.Locked = false;
        }

    }
}
