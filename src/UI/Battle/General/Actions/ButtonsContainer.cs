/*
 * Drives the battle action panel for the current unit selection. OnEnable reads the selected units
 * from GameInputController, decides which buttons are visible and which are locked, then Update
 * refreshes highlights, progress and locks every frame. Click handlers check the button's own
 * Locked and Interactable flags, then either forward to a GameInputController action or set unit
 * flags and Planner orders directly. An AI mode swaps the unit buttons for manual, aggressive and
 * defensive buttons that control the commander for aiRootId. OnEnable and Update both index the
 * first selected unit, so the selection must not be empty while the panel is enabled.
 */
using System;
using System.Collections.Generic;
using GOAP;
using GOAP.AI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Battle.General.Actions
{
	public class ButtonsContainer : MonoBehaviour
	{
		public Button fallbackButton;

		[SerializeField] private Button haltButton;
		[SerializeField] private HighlightButton holdButton;
		[SerializeField] private HighlightButton movementModeButton;
		[SerializeField] private Button popSkirmishersButton;
		[SerializeField] private Button pushSkirmishersButton;
		[SerializeField] private Button splitButton;
		[SerializeField] private Button combineButton;
		[SerializeField] private Button retreatButton;
		[SerializeField] private ProgressButton dismountButton;
		[SerializeField] private HighlightButton holdFireButton;
		[SerializeField] private HighlightButton supplyArty;
		[SerializeField] private HighlightButton supplyOthers;
		public ProgressButton limberingButton;
		/// <summary>
		/// One toggle shared by the whole selection. OnEnable seeds it from the first unit's
		/// enableLimbering, and each click flips it.
		/// </summary>
		bool currentLimberingState = false;
		/// <summary>
		/// Last dismount state applied to eligible cavalry. It also picks whether the dismount icon
		/// shows StateA or StateB.
		/// </summary>
		bool currentDismountState = false;
		public ProgressButton chargeButton;

		public AiButton aiButton;
		public HighlightButton agressiveAIButton;
		public HighlightButton defensiveAIButton;
		public Button manualAIButton;
		/// <summary>
		/// Id used to find or create the AI commander through CommanderManager. ShowAI sets it, and
		/// SetAiSettings and OnManualAIClick reuse it.
		/// </summary>
		private uint aiRootId;

		/// <summary>
		/// Assigned from GameInputController.selectedUnits in OnEnable. Update and several click
		/// handlers read index 0, so an empty list throws there.
		/// </summary>
		private List<UnitModel> selectedUnits;

		/// <summary>
		/// Orders a manual fallback for the first selected unit, but only when units are in its
		/// spotting area. The duration comes from the UnitPreference special modifiers.
		/// </summary>
		public void OnFallbackClick()
		{
			if (fallbackButton.Locked || !fallbackButton.Interactable)
				return;

			// A rectangle selection in progress cancels the click. A pending move or rotate
			// command is aborted before the new order is issued.
			switch (GameInputController.instance.CurrentCommand)
			{
				case GameInputController.ECommand.SelectionRect:
					return;
				case GameInputController.ECommand.PathMove:
				case GameInputController.ECommand.PointMove:
				case GameInputController.ECommand.Rotate:
					GameInputController.instance.AbortCurrentCommand();
					break;
			}

			if (selectedUnits[0].HasUnitsInArea(ERange.InSpottingArea))
				Planner.instance.ManualFallback(selectedUnits[0], UnitPreference.instance.specialModifiers.fallBackDuration);
		}

		/// <summary>
		/// Uses the first unit's current target, or else the nearest enemy in charge range. The
		/// charge is ordered only if IsChargeAvailable accepts that target.
		/// </summary>
		public void OnChargeClick()
		{
			if (chargeButton.Locked || !chargeButton.Interactable)
				return;

			switch (GameInputController.instance.CurrentCommand)
			{
				case GameInputController.ECommand.SelectionRect:
					return;
				case GameInputController.ECommand.PathMove:
				case GameInputController.ECommand.PointMove:
				case GameInputController.ECommand.Rotate:
					GameInputController.instance.AbortCurrentCommand();
					break;
			}

			UnitModel unit = selectedUnits[0];
			UnitModel target = unit.Target;
			if (target == null)
			{
				Neighbor neighbor = unit.NearestEnemyInArea(ERange.InChargeArea);
				if (neighbor != null)
					target = neighbor.unit;
			}

			if (target != null && unit.IsChargeAvailable(target))
				Planner.instance.ManualCharge(unit, target, true);
		}

		public void OnLimberingClick()
		{
			if (limberingButton.Locked || !limberingButton.Interactable)
				return;

			switch (GameInputController.instance.CurrentCommand)
			{
				case GameInputController.ECommand.SelectionRect:
					return;
			}

			// Units without the limbering ability are skipped and keep their own state.
			currentLimberingState = !currentLimberingState;
			int count = selectedUnits.Count;
			for (int i = 0; i < count; i++)
			{
				if (selectedUnits[i].abilProps.limbering)
					selectedUnits[i].IsLimbering = currentLimberingState;
			}
		}

		public void OnDismountClick()
		{
			if (dismountButton.Locked || !dismountButton.Interactable || !dismountButton.Visible)
				return;

			switch (GameInputController.instance.CurrentCommand)
			{
				case GameInputController.ECommand.SelectionRect:
					return;
			}

			// The new state is computed once, so every eligible unit gets the same value.
			// currentDismountState and the icon change only if at least one selected unit is
			// cavalry with meleeDamage at or below shockCavalryThreshold.
			bool newDismountState = !currentDismountState;
			int count = selectedUnits.Count;
			for (int i = 0; i < count; i++)
			{
				if (selectedUnits[i] is CavalryModel && selectedUnits[i].Weapon.meleeDamage <= Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold)
				{
					currentDismountState = newDismountState;
					selectedUnits[i].IsDismounting = currentDismountState;
					dismountButton.State = currentDismountState ? ProgressButton.eState.StateA : ProgressButton.eState.StateB;
				}
			}
		}

		/// <summary>
		/// Shows the AI toggle for the given root id. It is highlighted, and the AI mode panel
		/// opened, only if a commander already exists for that id.
		/// </summary>
		public void ShowAI(uint aiRootId)
		{
			this.aiRootId = aiRootId;
			aiButton.Locked = false;
			aiButton.Visible = true;

			Commander commander = CommanderManager.instance.GetCommander(aiRootId);
			aiButton.Highlight = commander != null;

			if (commander != null)
				SetAIModePanel();
		}

		/// <summary>
		/// LockAll hides the AI toggle along with the unit buttons it covers. Only the three AI
		/// mode buttons are then unlocked and shown.
		/// </summary>
		private void SetAIModePanel()
		{
			LockAll();
			manualAIButton.Locked = false;
			manualAIButton.Interactable = manualAIButton.Visible = true;
			agressiveAIButton.Locked = false;
			agressiveAIButton.Interactable = agressiveAIButton.Visible = true;
			defensiveAIButton.Locked = false;
			defensiveAIButton.Interactable = defensiveAIButton.Visible = true;
		}

		public uint AiRootId => aiRootId;

		/// <summary>
		/// Null destroys the commander for aiRootId after clearing player AI commands. A non-null
		/// object creates the commander on the player's side if none exists, then assigns the
		/// settings. SetAIModePanel locks the mode buttons, which clears their highlights. The
		/// highlights are then restored by reference comparison with the two config presets, so any
		/// other settings object leaves both off.
		/// </summary>
		public void SetAiSettings(AISettings settings)
		{
			Commander commander = CommanderManager.instance.GetCommander(aiRootId);
			if (settings == null)
			{
				if (commander != null)
				{
					GameInputController.instance.CleanupPlayerAICommands();
					CommanderManager.instance.DestroyCommander(commander);
					commander = null;
				}
			}
			else
			{
				if (commander == null)
					commander = CommanderManager.instance.CreateCommander(RuntimeVars.playerSide, aiRootId);
				commander.Settings = settings;
			}
			aiButton.Highlight = commander != null;
			aiButton.UpdateContent();
			// Keeps the army order list's AI markers in step with the commander just created,
			// changed or removed.
			BattleUIController.instance.pages.general.armyOrder.UpdateAiMarker();
			if (commander != null)
			{
				SetAIModePanel();
				if (commander.Settings == Config.gameSettings.ai.playerAttacker)
				{
					defensiveAIButton.Highlight = false;
					agressiveAIButton.Highlight = true;
				}
				else if (commander.Settings == Config.gameSettings.ai.playerDefender)
				{
					agressiveAIButton.Highlight = false;
					defensiveAIButton.Highlight = true;
				}
				GameInputController.instance.CleanupPlayerAICommands();
			}
		}

		/// <summary>
		/// Destroys the commander, rebuilds the unit panel through OnEnable, then re-shows the AI
		/// toggle, now unhighlighted because no commander remains.
		/// </summary>
		public void OnManualAIClick()
		{
			if (manualAIButton.Locked || !manualAIButton.Interactable)
				return;

			SetAiSettings(null);
			LockAll();
			OnEnable();
			ShowAI(aiRootId);
		}

		public void OnAgressiveAIClick()
		{
			if (agressiveAIButton.Locked || !agressiveAIButton.Interactable)
				return;

			// SetAiSettings clears these highlights through LockAll and sets them again from the
			// chosen preset.
			defensiveAIButton.Highlight = false;
			agressiveAIButton.Highlight = true;

			SetAiSettings(Config.gameSettings.ai.playerAttacker);
		}

		public void OnDefensiveAIClick()
		{
			if (defensiveAIButton.Locked || !defensiveAIButton.Interactable)
				return;

			agressiveAIButton.Highlight = false;
			defensiveAIButton.Highlight = true;

			SetAiSettings(Config.gameSettings.ai.playerDefender);
		}

		/// <summary>
		/// Visibility comes from the first unit for per-unit abilities and from the static checks
		/// for the rest. Locks are decided separately in OnEnable.
		/// </summary>
		private void DefineAvailableAbilities(UnitModel unit)
		{
			chargeButton.Visible = unit.abilProps.charge;

			limberingButton.Visible = unit.abilProps.limbering;

			// Only cavalry whose melee damage is at or below shockCavalryThreshold gets the
			// dismount button.
			dismountButton.Visible = unit is CavalryModel && unit.Weapon.meleeDamage <= Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold;

			popSkirmishersButton.Visible = IsPopScoutButtonVisible();

			pushSkirmishersButton.Visible = IsPushScoutButtonVisible();

			fallbackButton.Visible = unit.abilProps.fallback;

			movementModeButton.Visible = IsMovementModeButtonVisible();

			retreatButton.Visible = IsRetreatButtonVisible();

			holdFireButton.Visible = IsHoldFireButtonVisible();

			supplyOthers.Visible = supplyArty.Visible = IsSupplyButtonVisible();
		}

		/// <summary>
		/// Hold is highlighted only when every selected unit is holding position. The first unit
		/// found not holding turns the highlight off and ends the scan. An empty selection leaves
		/// it on.
		/// </summary>
		private void UpdateHoldHighlight()
		{
			for (int i = selectedUnits.Count - 1; i >= 0; i--)
			{
				UnitModel unit = selectedUnits[i];
				if (!unit.State(EUnitState.HoldingPosition))
				{
					holdButton.Highlight = false;
					return;
				}
			}
			holdButton.Highlight = true;
		}

		/// <summary>
		/// Runs every frame while the panel is enabled. OnEnable also calls it, so the first frame
		/// already shows current state.
		/// </summary>
		protected void Update()
		{
			UnitModel unit = selectedUnits[0];
			haltButton.Visible = IsHaltButtonVisible();
			if (haltButton.Visible)
				haltButton.Locked = !IsHaltButtonEnabled();

			holdButton.Visible = IsHoldButtonVisible();
			if (holdButton.Visible)
			{
				holdButton.Locked = !IsHoldButtonEnabled();
				UpdateHoldHighlight();
			}

			holdFireButton.Visible = IsHoldFireButtonVisible();
			// These highlights reflect only the first selected unit's flags, indexed by the
			// EUnitState value.
			holdFireButton.Highlight = unit.flags[(int)EUnitState.HoldingFire];

			supplyOthers.Visible = supplyArty.Visible = IsSupplyButtonVisible();
			supplyArty.Highlight = unit.flags[(int)EUnitState.SupplyArtillery];
			supplyOthers.Highlight = unit.flags[(int)EUnitState.SupplyInfantry];

			movementModeButton.Highlight = unit.movementMode == EMovementMode.Run;

			// The lock set in OnEnable is kept; only Interactable is restored here.
			if (!fallbackButton.Locked)
				fallbackButton.Interactable = true;

			if (!chargeButton.Locked)
			{
				UnitModel target = unit.Target;
				if (target == null)
				{
					Neighbor neighbor = unit.NearestEnemyInArea(ERange.InChargeArea);
					if (neighbor != null)
						target = neighbor.unit;
				}

				// The fill tracks charge recharge. The button is clickable only when a target
				// exists, chosen the same way as in OnChargeClick.
				chargeButton.Progress = unit.ChargeRechargeProgress();
				chargeButton.Interactable = target != null && unit.IsChargeAvailableUI(target);
			}

			if (!limberingButton.Locked)
			{
				if (unit.State(EUnitState.Limbering))
				{
					// Fraction of the unload time elapsed: limberingTime 1.5 with
					// artilleryUnloadDuration 3 gives 0.5. Limbered shows full progress, and any
					// other state passes -1, which hides the fill.
					float value = unit.limberingTime / UnitPreference.instance.specialModifiers.artilleryUnloadDuration;
					limberingButton.Progress = value;
				}
				else if (unit.State(EUnitState.Limbered))
					limberingButton.Progress = 1f;
				else
					limberingButton.Progress = -1f;
			}

			if (popSkirmishersButton.Visible)
				popSkirmishersButton.Locked = !IsPopScoutButtonEnabled();

			if (combineButton.Visible)
				combineButton.Locked = !IsCombineButtonEnabled();
		}

		/// <summary>
		/// Called by Unity when the panel becomes active, and directly from OnManualAIClick to
		/// rebuild the panel.
		/// </summary>
		[UsedImplicitly]
		protected void OnEnable()
		{
			selectedUnits = GameInputController.instance.selectedUnits;
			int count = selectedUnits.Count;
			UnitModel unit = selectedUnits[0];

			DefineAvailableAbilities(unit);

			// Fallback needs exactly one selected unit with units in its spotting area.
			fallbackButton.Locked = count != 1 || !selectedUnits[0].HasUnitsInArea(ERange.InSpottingArea);
			retreatButton.Locked = !IsRetreatButtonEnabled();

			if (movementModeButton.Visible)
			{
				movementModeButton.Locked = !IsMovementModeButtonEnabled();
				if (movementModeButton.Locked)
					movementModeButton.Highlight = false;
				else
					movementModeButton.Highlight = unit.movementMode == EMovementMode.Run;
			}

			if (holdFireButton.Visible)
			{
				holdFireButton.Locked = !IsHoldFireButtonEnabled();
				if (holdFireButton.Locked)
					holdFireButton.Highlight = false;
				else
					holdFireButton.Highlight = unit.flags[(int)EUnitState.HoldingFire];
			}

			if (supplyArty.Visible && supplyOthers.Visible)
			{
				supplyOthers.Locked = supplyArty.Locked = !IsSupplyButtonEnabled();
				if (supplyArty.Locked)
					supplyOthers.Highlight = supplyArty.Highlight = false;
				else
				{
					supplyArty.Highlight = unit.flags[(int)EUnitState.SupplyArtillery];
					supplyOthers.Highlight = unit.flags[(int)EUnitState.SupplyInfantry];
				}
			}

			// Both flags start true and are ANDed over the selection. One non-cavalry unit locks
			// dismount, and one unit that is not limbering artillery clears availableLimbering.
			// The limbering button locks only when both flags end false.
			bool availableLimbering = true;
			bool availableDismounting = true;
			for (int i = 0; i < count; i++)
			{
				availableDismounting &= selectedUnits[i] is CavalryModel;
				availableLimbering &= IsLimberingAllowed(selectedUnits[i]);
			}
			dismountButton.Locked = !availableDismounting;
			limberingButton.Locked = !availableLimbering && !availableDismounting;
			// Seeds the shared toggles from the first unit, so the next click flips from its
			// current setting.
			if (availableLimbering)
				currentLimberingState = unit.enableLimbering;
			if (availableDismounting)
			{
				currentDismountState = unit.enableDismounting;
				dismountButton.State = currentDismountState ? ProgressButton.eState.StateA : ProgressButton.eState.StateB;
			}

			// Charge needs a single selected unit with the charge ability.
			chargeButton.Locked = count != 1 || !unit.abilProps.charge;

			splitButton.Visible = IsSplitButtonVisible();
			if (splitButton.Visible)
				splitButton.Locked = !IsSplitButtonEnabled();

			combineButton.Visible = IsCombineButtonVisible();

			if (pushSkirmishersButton.Visible)
				pushSkirmishersButton.Locked = !IsPushScoutButtonEnabled();

			Update();
		}

		/// <summary>
		/// Locking through the typed buttons' Locked overrides also clears their highlight or
		/// progress.
		/// </summary>
		protected void OnDisable()
		{
			LockAll();
		}

		/// <summary>
		/// Locks and hides eight buttons: fallback, charge, limbering, dismount and the four AI
		/// buttons. Halt, hold and the remaining unit buttons are left as they are.
		/// </summary>
		public void LockAll()
		{
			fallbackButton.Locked = chargeButton.Locked = limberingButton.Locked = dismountButton.Locked = aiButton.Locked = manualAIButton.Locked = agressiveAIButton.Locked = defensiveAIButton.Locked = true;
			fallbackButton.Visible = chargeButton.Visible = limberingButton.Visible = dismountButton.Visible = aiButton.Visible = manualAIButton.Visible = agressiveAIButton.Visible = defensiveAIButton.Visible = false;
		}

		public void OnHaltClick()
		{
			GameInputController.instance.HaltAction();
		}

		/// <summary>
		/// True if any selected unit lacks the hold-position ability, or is neither idle nor
		/// holding position. With one idle unit and one moving unit it returns true; with an empty
		/// selection it returns false.
		/// </summary>
		public static bool IsHaltButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			for (int i = 0; i < count; i++)
			{
				UnitModel unit = units[i];
				if (!unit.abilProps.holdPosition)
					return true;

				if (unit.State(EUnitState.Idle) || unit.State(EUnitState.HoldingPosition))
					continue;

				return true;
			}
			return false;
		}

		/// <summary>
		/// Enabled only during an active mission, and only while at least one selected unit is not
		/// idle.
		/// </summary>
		public static bool IsHaltButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			for (int i = 0; i < count; i++)
			{
				if (!units[i].State(EUnitState.Idle))
					return true;
			}
			return false;
		}

		public void OnHoldClick()
		{
			GameInputController.instance.HoldAction();
		}

		/// <summary>
		/// Hold and halt share a slot, so exactly one of them is visible.
		/// </summary>
		public static bool IsHoldButtonVisible()
		{
			return !IsHaltButtonVisible();
		}

		public static bool IsHoldButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			return true;
		}

		public void OnRunClick()
		{
			GameInputController.instance.RunAction();
		}

		public static bool IsMovementModeButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;

			// Visibility checks only the first unit, while IsMovementModeButtonEnabled requires
			// every selected unit to pass.
			return units.Count > 0 && IsMovementModeAllowed(GameInputController.instance.selectedUnits[0]);
		}

		public static bool IsMovementModeButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			if (count <= 0)
				return false;
			for (int i = 0; i < count; i++)
			{
				if (!IsMovementModeAllowed(units[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Run mode needs the run ability and excludes the general, skirmish, cavalry and supply
		/// kinds.
		/// </summary>
		private static bool IsMovementModeAllowed(UnitModel unit)
		{
			return unit.abilProps.run && unit.kind != EUnitKind.General && unit.kind != EUnitKind.Skirmish && unit.kind != EUnitKind.Cavalry && unit.kind != EUnitKind.Supply;
		}

		public void OnPopSkirmishersClick()
		{
			GameInputController.instance.PopScoutAction();
		}

		public static bool IsPopScoutButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			if (units.Count <= 0)
				return false;

			// Shown for infantry, judged by the first unit. Enabling also requires a single,
			// uncaptured unit that can create a scout.
			return units[0].Kind == EUnitKind.Infantry;
		}

		public static bool IsPopScoutButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			List<UnitModel> units = GameInputController.instance.selectedUnits;
			if (units.Count != 1)
				return false;

			UnitModel unit = units[0];
			return unit.canCreateScout && !unit.IsCaptured;
		}

		public void OnPushSkirmishersClick()
		{
			GameInputController.instance.PushScoutAction();
		}

		public static bool IsPushScoutButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			if (units.Count <= 0)
				return false;
			// Shown when the first unit is a ScoutModel. Enabling also requires it to be the only
			// unit and uncaptured.
			return units[0] is ScoutModel;
		}

		public static bool IsPushScoutButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			List<UnitModel> units = GameInputController.instance.selectedUnits;
			if (units.Count != 1)
				return false;

			UnitModel unit = units[0];
			return unit is ScoutModel && !unit.IsCaptured;
		}

		public void OnSplitClick()
		{
			GameInputController.instance.SplitDivisionAction();
		}

		/// <summary>
		/// Split is offered only for a single selected DivisionModel.
		/// </summary>
		public static bool IsSplitButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			if (units.Count != 1)
				return false;

			return units[0] is DivisionModel;
		}

		public static bool IsSplitButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			return true;
		}

		public void OnCombineClick()
		{
			GameInputController.instance.CombineDivisionAction();
		}

		/// <summary>
		/// Visible when every selected unit is infantry in one and the same non-null division. A
		/// single DivisionModel is excluded, since it gets the split button.
		/// </summary>
		public static bool IsCombineButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			if (count <= 0)
				return false;
			if (count == 1 && units[0] is DivisionModel)
				return false;

			DivisionController divCommon = null;
			for (int i = 0; i < count; i++)
			{
				UnitModel unit = units[i];
				if (unit.Division == null || unit.Kind != EUnitKind.Infantry)
					return false;

				if (divCommon == null)
					divCommon = unit.Division;
				else if (unit.Division != divCommon)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Also needs a combine target from GameInputController. The selected units' HP plus the
		/// target's must fit within divisionSettings.maxHp: units at 300 and 200 merging into a
		/// target at 400 total 900, which is allowed if maxHp is 1000.
		/// </summary>
		public static bool IsCombineButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			UnitModel target = GameInputController.instance.CombineTarget();
			if (target == null)
				return false;

			List<UnitModel> units = GameInputController.instance.selectedUnits;
			float hp = 0;
			for (int i = units.Count - 1; i >= 0; i--)
				hp += units[i].HP;
			return target.HP + hp <= Config.gameSettings.divisionSettings.maxHp;
		}

		public void OnRetreatClick()
		{
			GameInputController.instance.RetreatAction();
		}

		public static bool IsRetreatButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;

			return units.Count > 0 && units[0].abilProps.retreat;
		}

		public static bool IsRetreatButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			return true;
		}

		public void OnHoldFireClick()
		{
			GameInputController.instance.HoldFireAction();
		}

		/// <summary>
		/// True only when the selection is non-empty and every unit has the holdFire ability.
		/// </summary>
		public static bool IsHoldFireButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			for (int i = 0; i < count; i++)
			{
				UnitModel unit = units[i];
				if (!unit.abilProps.holdFire)
					return false;
			}
			return count > 0;
		}

		public static bool IsHoldFireButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			return true;
		}

		public void OnSupplyArtyClick()
		{
			GameInputController.instance.SupplyArtilleryAction();
		}

		public void OnSupplyOthersClick()
		{
			GameInputController.instance.SupplyInfantryAction();
		}

		/// <summary>
		/// True only when the selection is non-empty and every unit is of the Supply kind. Both
		/// supply buttons share this result.
		/// </summary>
		public static bool IsSupplyButtonVisible()
		{
			List<UnitModel> units = GameInputController.instance.selectedUnits;
			int count = units.Count;
			for (int i = 0; i < count; i++)
			{
				UnitModel unit = units[i];
				if (unit.kind != EUnitKind.Supply)
					return false;
			}
			return count > 0;
		}

		public static bool IsSupplyButtonEnabled()
		{
			if (!BattleLogic.instance.missionManager.CurrentMission.Active)
				return false;

			return true;
		}

		/// <summary>
		/// Limbering is allowed only for artillery that also has the limbering ability.
		/// </summary>
		private bool IsLimberingAllowed(UnitModel unit)
		{
			return unit.abilProps.limbering && unit.kind == EUnitKind.Artillery;
		}
		private bool IsDismountingAllowed(UnitModel unit)
		{
			return unit is CavalryModel && !unit.State(EUnitState.Dismounting) && !unit.State(EUnitState.Dismounted);
		}
	}

	//===================================

	public class HighlightButton : Button
	{
		public GameObject highlightObject;

		private bool highlight;

		/// <summary>
		/// Hides a base member of the same name. The setter mirrors the flag onto highlightObject's
		/// active state.
		/// </summary>
		public new bool Highlight
		{
			get { return highlight; }
			set {
				highlight = value;
				highlightObject.SetActive(highlight);
			}
		}

		/// <summary>
		/// Locking always clears the highlight, and unlocking leaves it off until it is set again.
		/// </summary>
		public override bool Locked
		{
			set {
				base.Locked = value;
				if (value)
					Highlight = false;
			}
		}
	}

	//===================================

	public class ProgressButton : Button
	{
		public GameObject progressObject;
		public Image progressImage, buttonIcon;
		public Sprite stateA, stateB;

		public enum eState
		{
			StateA, StateB
		}
		/// <summary>
		/// Starts at StateB, matching the icon Progress shows at zero or below.
		/// </summary>
		private eState state = eState.StateB;

		/// <summary>
		/// Values at or below 0 hide the fill and show stateB. Values above 0 show the fill at that
		/// amount, and 1 or more also switches the icon to stateA. For example, 0.5 shows a half
		/// fill and leaves the icon unchanged.
		/// </summary>
		public new float Progress
		{
			set {
				if (value <= 0)
				{
					progressObject.SetActive(false);
					buttonIcon.sprite = stateB;
                }
                else
                {
					progressObject.SetActive(true);
					progressImage.fillAmount = value;
                }
				if (value >= 1)
					buttonIcon.sprite = stateA;
            }
		}

		/// <summary>
		/// StateA shows the stateA sprite, and any other value shows stateB. Progress can later
		/// overwrite the icon without changing this field.
		/// </summary>
		public eState State
		{
			get { return state; }
			set {
				state = value;
				switch (state)
				{
					case eState.StateA:
						buttonIcon.sprite = stateA;
						break;
					default:
						buttonIcon.sprite = stateB;
						break;
				}
			}
		}

		/// <summary>
		/// Locking passes -1 to Progress, which hides the fill and resets the icon to stateB.
		/// </summary>
		public override bool Locked
		{
			set {
				base.Locked = value;
				if (value)
					Progress = -1;
			}
		}
	}
}
