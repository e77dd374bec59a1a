/*
 * Turns unit orders into per-unit action stacks and advances those stacks each frame. Most order
 * methods take the unit's list through ActionsByUnit, push one Move, DummyAction or Idle action,
 * and subscribe a completion handler that clears the state flags, lock or arrow the order set. The
 * stack's last element is the running action; its precondition chain is pushed above it and run
 * first, while a condition ends it. Static helpers such as ChaseAction, ChargeAction and
 * FallbackAction build an action without touching any list. Update checks conditions, expands
 * preconditions and spends each frame's time on the top of every unit's stack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GOAP.AI;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Precondition;
using GOAP.Target;
using Debug = UnityEngine.Debug;
using Idle = GOAP.Action.Idle;
using UnityEngine;

namespace GOAP
{
	/// <summary>
	/// Singleton: Init must run before instance is used, including inside the static
	/// FallbackAction.
	/// </summary>
	public class Planner
	{
		public static Planner instance;

		/// <summary>
		/// A second Init without Destroy in between throws, because instance is still set.
		/// </summary>
		Planner ()
		{
			if (instance != null)
				throw new Exception ("Duplicate init");
			
			LevelManager.objectsTracker.AddTrackedObject (this, string.Empty);
		}

		public static readonly PriorityHolder IdlePriority = new PriorityHolder { value = 0.0f };

		public static void Init ()
		{
			instance = new Planner ();
		}

		public void Destroy ()
		{
			instance = null;
		}

		/// <summary>
		/// The list reference is read before CancelActions, so callers append to the list object
		/// the unit held on entry.
		/// </summary>
		List<IAction> ActionsByUnit (UnitModel unit)
		{
			List<IAction> actions = unit.actions;
			unit.CancelActions ();
			
			return actions;
		}
		
		/// <summary>
		/// A Move toward a direction target with no ending condition.
		/// </summary>
		public void Rotate (UnitModel unit, Vector3 dir)
		{
			UnitDirection target = UnitDirection.Create (unit, dir);
			List<IAction> actions = ActionsByUnit (unit);

			actions.Add (Move.Create (unit, target));
		}

		/// <summary>
		/// Unlike the other Rotate overload, this move is ended by a condition tied to the target
		/// unit.
		/// </summary>
		public void Rotate (UnitModel unit, UnitModel target)
		{
            ReadyToAttackOrMeleeOrDeadOrExitResponse cond = ReadyToAttackOrMeleeOrDeadOrExitResponse.Create (unit, target);
			UnitDirection pr = UnitDirection.Create(unit, target);
			List<IAction> actions = ActionsByUnit (unit);
			actions.Add (Move.Create (unit, pr, null, cond));
		}
		
		/// <summary>
		/// Surrendered units get no condition, only a log line. Among the rest, only non-player
		/// artillery that is neither General nor Supply gets a threat-area stop. The caller's
		/// onComplete goes into Move.Create, and OnMovePlayerToTargetWithFireComplete is added
		/// after it.
		/// </summary>
		public IAction MovePlayerToTargetWithFire (UnitModel unit, ITarget target, OnActionCompleteDelegate onComplete = null, IPrecondition precondition = null, float maxGroupSpeed = 0.0f)
		{
			List<IAction> actions = ActionsByUnit (unit);
			unit.Target = null;
			ICondition cond = null;

			if (unit.flags[(int)EUnitState.Surrendered]) {
				Debug.Log (unit + " will move to ... (Surrendered)");
			} else {
                if (unit.kind != EUnitKind.General && unit.kind != EUnitKind.Supply) {
				    if (unit.side != RuntimeVars.playerSide && unit.kind == EUnitKind.Artillery) {
					    cond = EnemyEnterArea.Create (unit, ERange.InThreatArea);
				    }
                }
			}

			unit.flags[(int)EUnitState.IsFireAtMove] = true;
			
			Move move = Move.Create (unit, target, onComplete, cond, precondition);
			actions.Add (move);
			move.onActionComplete += OnMovePlayerToTargetWithFireComplete;
			
			// Stored on the unit as given; the default is 0.
			unit.maxGroupSpeed = maxGroupSpeed;
			
			return move;
		}
		
		/// <summary>
		/// Clears the fire-at-move flag set when the order was issued, and redraws the arrow only
		/// for a selected unit that still has a target.
		/// </summary>
		static void OnMovePlayerToTargetWithFireComplete (UnitModel unit, bool isCanceled)
		{
			unit.flags[(int)EUnitState.IsFireAtMove] = false;

			if (unit.target != null && unit.isSelected) {
				unit.SetArrowData (new List<Vector2> {unit.PositionV2, unit.target.PositionV2});
			}
		}

		public IAction MoveToTargetWithFire (UnitModel unit, ITarget target, OnActionCompleteDelegate d = null, ICondition condition = null, IPrecondition precondition = null)
		{
			List<IAction> actions = ActionsByUnit (unit);
			unit.Target = null;

			// Defaults are filled only when the caller passes no condition; a caller-supplied
			// condition also leaves the precondition as given.
			if (condition == null) {
				if (unit.flags[(int)EUnitState.Surrendered]) {
					Debug.Log (unit + " will move to ... (Surrendered)");
				} else if (unit.kind == EUnitKind.General || unit.kind == EUnitKind.Supply) {
					// Generals and supply units stop on enemies entering the threat area only
					// while under AI control.
					if (unit.IsUnderAIControl) {
						condition = EnemyEnterArea.Create (unit, ERange.InThreatArea);
					}
				} else {
					if (unit.IsUnderAIControl && unit.kind == EUnitKind.Artillery) {
						condition = EnemyEnterArea.Create (unit, ERange.InThreatArea);
					}
					// Other non-surrendered units get the collision-with-fire precondition unless
					// the caller supplied one.
					precondition = precondition ?? UnitsCollisionWithFire.Create (unit);
				}

			}

			Move action = Move.Create (unit, target, d, condition, precondition);
			actions.Add (action);

			return action;
		}

		public void MeleeMoveToTarget (UnitModel unit, ITarget target, OnActionCompleteDelegate d = null, IPrecondition precondition = null)
		{
			// The stop radius is 10% beyond the threat range; for example, a threatRange of 100
			// gives 110. Unlike the other move orders, unit.Target is left as it is.
			ICondition condition = EnemyEnterRadius.Create (unit, unit.threatRange * 1.1f);
			Move action = Move.Create (unit, target, d, condition, precondition);
			List<IAction> actions = ActionsByUnit (unit);
			actions.Add (action);
		}
		
		/// <summary>
		/// Always returns true.
		/// </summary>
		public bool MoveToTarget (UnitModel unit, ITarget target, ICondition condition, IPrecondition precondition = null, OnActionCompleteDelegate d = null)
		{
			List<IAction> actions = ActionsByUnit (unit);
			unit.Target = null;

			Move action = Move.Create (unit, target, d, condition, precondition);
			actions.Add (action);
			
			return true;
		}

		public IAction TakeFortification (Fortification fortification, UnitModel unit, bool restoreOnLoad)
		{
			List<IAction> actions = ActionsByUnit (unit);
			// When restoreOnLoad is set, the order is also recorded through BattleController's
			// action list.
			if (restoreOnLoad) {
				BattleController.instance.Actions.TakeFortificationCreate (unit, fortification);
			}
			
			unit.Target = null;
			// Set here and cleared by OnTakeFortificationComplete, whether the action finishes or
			// is cancelled.
			unit.flags[(int)EUnitState.ReturningToPlaceholder] = true;

			IPrecondition precondition = GOAP.Precondition.TakeFortification.Create (unit, fortification);
			DummyAction action = DummyAction.Create (unit, precondition, null, true, true);

			action.onActionComplete += OnTakeFortificationComplete;
			actions.Add (action);
			
			return action;
		}

        public static void OnTakeFortificationComplete (UnitModel unit, bool isCanceled)
		{
			unit.SetState (EUnitState.ReturningToPlaceholder, false);
		}

		/// <summary>
		/// Builds a move onto the target unit without queuing it. The move ends when the target is
		/// reached or is dead or surrendered.
		/// </summary>
		public static IAction CaptureUnitAction (UnitModel unit, UnitModel target)
		{
			ITarget targetUnit = Unit.Create (unit, target);
			ICondition condition = EnterAreaOrDeadOrSurrendered.Create (unit, target);
			
			return Move.Create (unit, targetUnit, null, condition);
		}

		public IAction ReinforcementMove (UnitModel unit, Vector2 targetPosition, float targetRotation, EMovementMode movementMode)
		{
			List<IAction> actions = ActionsByUnit (unit);
			IPrecondition action = MoveReinforcement.Create (unit, targetPosition, targetRotation, movementMode);
			var dummyAction = DummyAction.Create (unit, action, null, true, false);
			dummyAction.onActionComplete += OnReinforcementsMoveFinish;
			// The unit stays locked until OnReinforcementsMoveFinish, which also clears
			// CanCrossBorder.
			unit.Locked = true;

			actions.Add (dummyAction);
			
			return dummyAction;
		}

		void OnReinforcementsMoveFinish (UnitModel unit, bool isCanceled)
		{
			unit.Locked = false;
			unit.flags[(int)EUnitState.CanCrossBorder] = false;
		}
		
		public IAction ManualChaseTarget (UnitModel unit, UnitModel target, bool restoreOnLoad)
		{
			List<IAction> actions = ActionsByUnit (unit);
			if (restoreOnLoad) {
				BattleController.instance.Actions.ChaseTargetCreate (unit, target);
			}
			
			// Sets a deadline of the current time plus chaseDuration; with time 30 and
			// chaseDuration 5, it is 35. The completion handler resets it to Single.MaxValue.
			unit.attackCancelTime = RuntimeVars.time + UnitPreference.instance.specialModifiers.chaseDuration;
			IPrecondition action = GOAP.Precondition.ManualChaseTarget.Create (unit, target);
			DummyAction dummyAction = DummyAction.Create (unit, action, null, true, false);
			dummyAction.onActionComplete += OnManualChaseComplete;
			
			actions.Add (dummyAction);
			
			List<Vector2> vectors = new List<Vector2> {
				unit.PositionV2, target.PositionV2
			};
			unit.SetArrowData (vectors);

			return dummyAction;
		}

		/// <summary>
		/// Single.MaxValue stands for no pending attack deadline.
		/// </summary>
		static void OnManualChaseComplete (UnitModel unit, bool isCanceled)
		{
			unit.view.CleanupArrow ();
			unit.attackCancelTime = Single.MaxValue;
		}

		/// <summary>
		/// Returns false and leaves the unit's current actions untouched when the ending condition
		/// already holds.
		/// </summary>
		public bool AiChaseTarget (UnitModel unit, UnitModel target, OnActionCompleteDelegate d)
		{
			ICondition condition;
			
			if (unit.isMeleeOnly) {
				condition = EnemyIsDeadOrChargeIsOver.Create (unit, target);
			} else {
				condition = CollideWithEnemyOrDead.Create (unit, target);
			}
			
			// This check comes before ActionsByUnit so that an order which would end at once does
			// not cancel the unit's current actions. The unused condition is released here.
			if (condition.IsComplete ()) {
				condition.Release ();
				return false;
			}

			List<IAction> actions = ActionsByUnit (unit);
			unit.Target = target;

			IPrecondition precondition;
			
			if (unit.isMeleeOnly) {
				precondition = MeleeChase.Create (unit, target);
			} else {
				precondition = RangeAttackChase.Create (unit, target);
			}

			// The caller's delegate is the only completion handler, so nothing is reset on
			// completion here.
			DummyAction action = DummyAction.Create (unit, precondition, condition, false, true);
			action.onActionComplete += d;
			
			actions.Add (action);

			return true;
		}

		/// <summary>
		/// Same melee/ranged choice as AiChaseTarget, but it neither checks the condition up front
		/// nor adds the action to any list.
		/// </summary>
		public static IAction ChaseAction (UnitModel unit, UnitModel target, OnActionCompleteDelegate d)
		{
			unit.Target = target;
			
			IPrecondition precondition;
			ICondition condition;
			
			if (unit.isMeleeOnly) {
				precondition = MeleeChase.Create (unit, target);
				condition = EnemyIsDeadOrChargeIsOver.Create (unit, target);
			} else {
				precondition = RangeAttackChase.Create (unit, target);
				condition = CollideWithEnemyOrDead.Create (unit, target);
			}

			DummyAction action = DummyAction.Create (unit, precondition, condition, false, true);
			action.onActionComplete += d;

			return action;
		}

		public void PlayerRangeAttack (UnitModel unit, UnitModel target, bool restoreOnLoad)
		{
			List<IAction> actions = ActionsByUnit (unit);
			if (restoreOnLoad) {
				BattleController.instance.Actions.PlayerRangeAttackCreate (unit, target);
			}
			
			// Uses the same deadline scheme as ManualChaseTarget; OnPlayerRangeAttackFinish resets
			// it to Single.MaxValue and clears TargetSetByUser.
			unit.attackCancelTime = RuntimeVars.time + UnitPreference.instance.specialModifiers.chaseDuration;
			unit.SetPlayerTarget (target);
			
			var chase = PlayerRangeAttackChase.Create (unit, target);
			ICondition condition = PlayerRangeAttackCancel.Create (unit, target);
			DummyAction dummyAction = DummyAction.Create (unit, chase, condition, true, true);
			dummyAction.onActionComplete += OnPlayerRangeAttackFinish;

			List<Vector2> vectors = new List<Vector2> (2) {
					unit.rect.center, target.rect.center
				};
			unit.SetArrowData (vectors);
			
			actions.Add (dummyAction);
		}

		static void OnPlayerRangeAttackFinish (UnitModel unit, bool isCanceled)
		{
			unit.SetState (EUnitState.TargetSetByUser, false);
			unit.view.CleanupArrow ();
			unit.attackCancelTime = Single.MaxValue;
		}

		/// <summary>
		/// Thin wrapper that queues ChargeAction's result after clearing the unit's stack.
		/// </summary>
		public IAction AiCharge (UnitModel unit, UnitModel target, OnActionCompleteDelegate d = null)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			IAction action = ChargeAction (unit, target, d);

			actions.Add (action);

			return action;
		}

		public IAction ManualCharge (UnitModel unit, UnitModel target, bool restoreOnLoad)
		{
			List<IAction> actions = ActionsByUnit (unit);
			if (restoreOnLoad) {
				BattleController.instance.Actions.ChargeCreate (unit, target);
			}
			
			// Uses the same deadline scheme as ManualChaseTarget, reset in OnManualChargeComplete.
			unit.attackCancelTime = RuntimeVars.time + UnitPreference.instance.specialModifiers.chaseDuration;
			
			var action = GOAP.Precondition.ManualCharge.Create (unit, target);
			DummyAction dummyAction = DummyAction.Create (unit, action, null, true, false);
			dummyAction.onActionComplete += OnManualChargeComplete;
			
			actions.Add (dummyAction);

			List<Vector2> vectors = new List<Vector2> (2) {
				unit.rect.center, target.rect.center
			};
			unit.SetArrowData (vectors);
			
			unit.SendBattleHudMessage ("ShowChargeNotification");
			
			return dummyAction;
		}

		static void OnManualChargeComplete (UnitModel unit, bool isCanceled)
		{
			unit.view.CleanupArrow ();
			unit.attackCancelTime = Single.MaxValue;
		}

		/// <summary>
		/// Sets the unit's target and a raw flag index before building the action.
		/// </summary>
		public static IAction ChargeAction (UnitModel unit, UnitModel target, OnActionCompleteDelegate d = null)
		{
			unit.Target = target;
			unit.flags [34] = false;

			ICondition condition = ChargeFinish.Create (unit, target);
			DummyAction action = DummyAction.Create (unit, ChargeChase.Create (unit, target), condition, false, true);
			// Multicast handlers run in subscription order, so the caller's delegate sees
			// unit.Target before OnChargeComplete clears it.
			action.onActionComplete += d;
			action.onActionComplete += OnChargeComplete;

			return action;
		}

		static void OnChargeComplete (UnitModel unit, bool isCanceled)
		{
			unit.Target = null;
		}
		
		public void HoldPosition (UnitModel unit, bool restoreOnLoad)
		{
			List<IAction> actions = ActionsByUnit (unit);
			if (restoreOnLoad) {
				BattleController.instance.Actions.HoldPositionCreate (unit);
			}

			// This is the action-level Idle imported by the alias at the top, not the pooled
			// planner action of the same name.
			Idle action = Idle.Create (unit, Hold.Create (unit), HoldCondition.Create (unit));
			action.onActionComplete += OnHoldFinish;
			
			unit.HoldFlag ();
			unit.SetState (EUnitState.HoldingPosition, true);
			unit.SetState (EUnitState.Idle, true);
			
			actions.Add (action);

			// Only player-side units get the hold notification.
			if (unit.side == RuntimeVars.playerSide) {
				unit.SendBattleHudMessage ("ShowHoldNotification");
			}
		}

		void OnHoldFinish (UnitModel unit, bool isCanceled)
		{
			unit.CancelHold ();
		}

		public void HoldPlaceholderIdle (UnitModel unit)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			Idle action = Idle.Create (unit, GOAP.Precondition.HoldPlaceholderIdle.Create (unit), HoldPlaceholderCondition.Create (unit));
			
			unit.SetState (EUnitState.ReturningToPlaceholder, true);
			action.onActionComplete += OnHoldPlaceholderComplete;
			
			actions.Add (action);
		}

        public static void OnHoldPlaceholderComplete (UnitModel unit, bool isCanceled)
		{
			
			// The placeholder is released only on cancellation; a normal finish keeps it, while
			// both paths end the hold.
			if (isCanceled) {
				unit.ReleasePlaceholder ();
			}

			unit.SetState (EUnitState.ReturningToPlaceholder, false);
			unit.CancelHold ();
		}

		/// <summary>
		/// With no precondition or condition, nothing queued here can end this action.
		/// </summary>
		public IAction Freeze (UnitModel unit)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			DummyAction action = DummyAction.Create (unit, null, null, true, true);
			
			actions.Add (action);
			
			return action;
		}

		/// <summary>
		/// Group exit, placeholder release and state changes happen before ActionsByUnit cancels
		/// the old actions.
		/// </summary>
		public IAction MoveToRetreatArea (UnitModel unit, Vector3 targetPosition, bool restoreOnLoad)
		{
			unit.ExitFromGroup ();
			unit.ReleasePlaceholder ();
			
			unit.SetState (EUnitState.Retreating, true);
			
			// Only artillery is marked as limbering.
			if (unit.kind == EUnitKind.Artillery) {
				unit.IsLimbering = true;
			}
			
			List<IAction> actions = ActionsByUnit (unit);
			if (restoreOnLoad) {
				BattleController.instance.Actions.MoveToRetreatAreaCreate (unit, targetPosition);
			}

			IPrecondition precondition = MoveRetreatArea.Create (unit, targetPosition);
			DummyAction action = DummyAction.Create (unit, precondition, null, true, true);
			action.onActionComplete += OnMoveToRetreatAreaComplete;
			
			actions.Add (action);
			
			unit.SendBattleHudMessage ("ShowRoutNotification");
			
			return action;
		}

		void OnMoveToRetreatAreaComplete (UnitModel unit, bool isCanceled)
		{
			unit.flags[(int)EUnitState.Retreating] = false;
			unit.SetState (EUnitState.CanCrossBorder, false);
		}

		public IAction Surrender (UnitModel unit)
		{
			// AI-controlled units are detached from their commander before the retreat move is
			// queued.
			if (unit.IsUnderAIControl) {
				unit.aiData.commander.RemoveUnit (unit);
			}
			
			List<IAction> actions = ActionsByUnit (unit);
			IPrecondition precondition = MoveRetreatArea.Create (unit, TerrainModifiersManager.instance.RetreatAreaTarget(unit));
			DummyAction action = DummyAction.Create (unit, precondition, null, true, true);
			action.onActionComplete += OnSurrenderComplete;
			
			actions.Add (action);
			
			unit.SendBattleHudMessage ("ShowRoutNotification");
			
			return action;
		}

		/// <summary>
		/// Only CanCrossBorder is reset; Surrender sets no other state here.
		/// </summary>
		void OnSurrenderComplete (UnitModel unit, bool isCanceled)
		{
			unit.SetState (EUnitState.CanCrossBorder, false);
		}

		/// <summary>
		/// Tears the unit out of play: it loses its collider, commander, HUD and group, and is
		/// locked. No completion handler is attached, so the planner undoes none of these.
		/// </summary>
		public IAction Shutter (UnitModel unit)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			unit.ExitFromGroup ();
			unit.ReleasePlaceholder ();
			
			unit.SetState (EUnitState.Shutter, true);
			unit.SetState (EUnitState.Retreating, true);

			MonoBehaviourSingleton<UnitManager>.instance.RemoveUnitCollider (unit);
			
			// The army-order panel is refreshed only for in-bounds player units.
			if (unit.side == RuntimeVars.playerSide && unit.InBounds) {
				MonoBehaviourSingleton<BattleUIController>.instance.pages.general.armyOrder.MarkDirty ();
			}

			CommanderManager.instance.RemoveUnit (unit);


			unit.DestroyBattleHud();
			unit.Locked = true;
			
			var shutter = MoveShutter.Create (unit);
			DummyAction action = DummyAction.Create (unit, shutter, null, true, true);
			
			actions.Add (action);
			
			return action;
		}

		public void WaveringFallback (UnitModel unit)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			unit.SetState (EUnitState.WaveringFallback, true);
			unit.SetState (EUnitState.Fallback, true);
			
			// The move can be interrupted by a condition that uses the wavering morale threshold.
			ICondition condition = WaveringFallbackInterruption.Create (unit, ERange.InFallbackArea, UnitPreference.instance.moraleThreshold.wavering);
			IPrecondition precondition = GOAP.Precondition.Fallback.Create (unit);
			
			unit.SetState (EUnitState.Oblique, true);
			ITarget target = EvasionPath.Create (unit);
			unit.CancelHold ();
			unit.CancelHoldFire ();
			
			unit.ExitFromGroup ();
			
			// The handler clears the three states set here and unlocks the unit.
			Move action = Move.Create (unit, target, OnWaveringFallbackFinish, condition, precondition);
			actions.Add (action);
		}
		
		public static IAction FallbackAction (UnitModel unit, bool checkThreatRange)
		{
			unit.SetState (EUnitState.Oblique, true);
			unit.SetState (EUnitState.Fallback, true);
			
			var condition = MoveStopTimerOrResponseAreaOrMapBorders.Create (unit, UnitPreference.instance.specialModifiers.fallBackDuration, checkThreatRange);
			ITarget target = EvasionPath.Create (unit);
			// The fallback precondition is applied only when the unit's ability properties allow
			// it.
			IPrecondition precondition = unit.abilProps.fallback ? GOAP.Precondition.Fallback.Create(unit) : null;
			
			// Uses instance, so Init must have run even though this method is static.
			Move move = Move.Create (unit, target, instance.OnFallbackFinish, condition, precondition);

			return move;
		}

		public void Fallback (UnitModel unit, bool checkThreatRange = true)
		{
			List<IAction> actions = ActionsByUnit (unit);

			IAction action = FallbackAction (unit, checkThreatRange);
			
			actions.Add (action);
		}

		static void OnWaveringFallbackFinish (UnitModel u, bool isCanceled)
		{
			u.SetState (EUnitState.Oblique, false);
			u.SetState (EUnitState.WaveringFallback, false);
			u.SetState (EUnitState.Fallback, false);
			u.Locked = false;
		}

		void OnFallbackFinish (UnitModel unit, bool isCanceled)
		{
			unit.SetState (EUnitState.Fallback, false);
			unit.Locked = false;
			unit.SetState (EUnitState.Oblique, false);
		}

		public IAction ManualFallback (UnitModel unit, float duration)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			unit.CancelHold ();
			unit.CancelHoldFire ();
			
			unit.SetState (EUnitState.Fallback, true);
			
			// Ends purely on elapsed duration. The handler clears Fallback and Oblique but does
			// not touch the lock.
			ICondition condition = MoveStopTimer.Create (duration);
			
			unit.SetState (EUnitState.Oblique, true);
			ITarget target = EvasionPath.Create (unit);
			Move action = Move.Create (unit, target, OnManualFallbackFinish, 
							condition, ManualFallbackPrecondition.Create (unit));
			
			actions.Add (action);

			return action;
		}

		void OnManualFallbackFinish (UnitModel unit, bool isCanceled)
		{
			unit.SetState (EUnitState.Fallback, false);
			unit.SetState (EUnitState.Oblique, false);
		}

		/// <summary>
		/// Returns null when the scout attaches at once or the cancel condition already holds;
		/// otherwise it returns the queued move.
		/// </summary>
		public IAction PushScout (ScoutModel scout)
		{
			UnitModel owner = MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit (scout.ownerUnitID);

			// Within 55 units the scout attaches right away; at 60 it moves toward the owner
			// instead.
			if (scout.Distance (owner) <= 55.0f) {
				owner.AttachScout (scout);
				return null;
			}

			ICondition condition = PushScoutsCancel.Create (scout, owner);
			
			// As in AiChaseTarget, an already-complete condition is released before the scout's
			// actions are touched.
			if (condition.IsComplete ()) {
				condition.Release ();
				return null;
			}
			
			List<IAction> actions = ActionsByUnit (scout);
			scout.Target = null;

			// Targets the owner with a distance of 50, below the attach radius of 55.
			ITarget unit = GOAP.Target.Unit.Create (scout, owner, 50.0f, default(Vector2));
			Move moveAction = Move.Create (scout, unit, OnPushScoutFinish, condition);
			
			actions.Add (moveAction);

			return moveAction;
		}

		void OnPushScoutFinish (UnitModel unit, bool isCanceled)
		{
			if (isCanceled) {
				return;
			}
			// After an uncancelled arrival, a PushScout planner action is queued with the unit
			// manager, casting the unit back to ScoutModel.
			MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction (PlannerAction.PushScout.Create ((ScoutModel)unit));
		}

		public void Skirmish (UnitModel unit)
		{
			List<IAction> actions = ActionsByUnit (unit);
			
			actions.Add (SkirmishAction (unit));
		}

		/// <summary>
		/// Sets Skirmish, Fallback and Oblique; OnSkirmishFinished clears all three and unlocks the
		/// unit.
		/// </summary>
		public static IAction SkirmishAction (UnitModel unit)
		{
			unit.SetState (EUnitState.Skirmish, true);
			unit.SetState (EUnitState.Fallback, true);
			
			var condition = MoveThreatAreaOrMapBorders.Create (unit);
			unit.SetState (EUnitState.Oblique, true);
			ITarget target = EvasionPath.Create (unit);
			return Move.Create (unit, target, OnSkirmishFinished, condition, GOAP.Precondition.Fallback.Create (unit));
		}

		static void OnSkirmishFinished (UnitModel u, bool isCanceled)
		{
			u.SetState (EUnitState.Fallback, false);
			u.Locked = false;
			u.SetState (EUnitState.Skirmish, false);
			u.SetState (EUnitState.Oblique, false);
		}
		
		/// <summary>
		/// Spends dt on each unit's stack in three steps: prune completed actions, expand
		/// preconditions, then run the top until the time is used up.
		/// </summary>
		public void Update (float dt)
		{
			UnitModel[] units = MonoBehaviourSingleton<UnitManager>.instance.units;
			int count = MonoBehaviourSingleton<UnitManager>.instance.unitsCount;

			for (int i = 0; i < count; i++) {
				
				UnitModel unit = units [i];
				List<IAction> actions = unit.actions;
				
				float leftTime = dt;
				
				// Movement flags are cleared before any action runs, so they reflect only this
				// frame's run.
				unit.flags[(int)EUnitState.Walking] = false;
				unit.flags[(int)EUnitState.Running] = false;
				unit.flags[(int)EUnitState.TurnOnPlace] = false;
				
				// Scans from the bottom. The first action whose complete condition holds is
				// cancelled together with everything stacked above it.
				for (int j = 0; j < actions.Count; j++) {
					
					if (actions [j].CheckCompleteCondition) {
						
						// Cancels top-down; with [A, B, C] and B complete, C and then B are
						// cancelled, leaving [A].
						for (int k = actions.Count - 1; k >= j; k--) {
							actions [k].Cancel ();
						}
						
						actions.RemoveRange (j, actions.Count - j);

						// An emptied stack sends the unit to idle.
						if (j == 0) {
							unit.Idle();
						}
						
						break;
					}
				}

				// Pushes the whole precondition chain of the top action, so the deepest
				// precondition ends up on top and runs first.
				if (actions.Count > 0) {
					IAction precondition = actions [actions.Count - 1].PreconditionAction;

					while (precondition != null) {
						actions.Add (precondition);
						precondition = precondition.PreconditionAction;
					}
				}

				bool addedPrecondition = false;
				int loopsCount = 0;

				// Run returns unspent time. The loop allows at most 20 runs per frame.
				while (leftTime > 0.0f && loopsCount++ < 20) {
					
					// An empty stack is handed to unit.Idle before the top is read.
					if (actions.Count == 0) {
						unit.Idle();
					}


					var previousTime = leftTime;
					
					IAction action = actions [actions.Count - 1];
					
					leftTime = action.Run (leftTime);
					
					// A freshly pushed precondition that consumed no time is dropped, and the
					// frame ends; for example, 0.016 in and 0.016 back pops it with leftTime 0.
					if (addedPrecondition) {
						addedPrecondition = false;
						if (leftTime >= previousTime) {
							leftTime = 0.0f;
							actions.RemoveAt (actions.Count - 1);
						}
					}
					
					// Spare time means the top action finished, so it is popped and the rest goes
					// to the action below.
					if (leftTime > 0.0f) {
						
						actions.RemoveAt (actions.Count - 1);
						
						if (actions.Count > 0) {
							IAction previousAction = actions [actions.Count - 1];
							
							// An action that still is not complete gets its precondition chain
							// pushed again if it asks for this every time.
							if (previousAction.AlwaysAskPrecondition && !previousAction.CheckCompleteCondition) {
								
								IAction precondition = previousAction.PreconditionAction;
								
								while (precondition != null) {
									actions.Add (precondition);
									addedPrecondition = true;
									precondition = precondition.PreconditionAction;
								}
							}
						}
					}
				}

				// Time left after the loop means all 20 runs finished early. The warning is logged
				// only on the first frame of such a streak, tracked by lastFrameLoopedAction.
				if (leftTime > 0.0f) {
					if (!unit.lastFrameLoopedAction) {
                        string message = "Looped action: leftTime = " + leftTime + " / loopsCount = " + loopsCount;
						for (int j = 0; j < actions.Count; j++) {
							message += "\n" + j + "Action " + actions [j];
						}
						Debug.LogWarning (message);
					}
					unit.lastFrameLoopedAction = true;
				} else {
					unit.lastFrameLoopedAction = false;
				}
			}
		}
	}
}
