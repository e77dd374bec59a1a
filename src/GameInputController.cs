/*
 * Turns mouse and keyboard input into selection changes and unit orders during deployment and
 * battle. Update runs every frame: it caches the mouse and terrain hit, aborts any command while
 * UI input is locked, sends button releases to the active command, advances that command and polls
 * hotkeys. Pointer presses arrive through OnPointerDown and start one ECommand mode; each mode has
 * a Start method that sets currentCommand and usually subscribes to OnSelectionChanged, and a
 * Finish method that unsubscribes, hides previews and returns to None. Selection is always rebuilt
 * in selectedUnitsTemp and committed by ApplySelectionArray. Long-press timers turn path moves and
 * drags into Rotate, and a single-unit point move into PointMoveAndRotate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UI;
using GOAP;
using JetBrains.Annotations;
using UnityTimer;

/// <summary>
/// Singleton component created by Init; only one ECommand is active at a time, held in
/// currentCommand.
/// </summary>
public class GameInputController : MonoBehaviourSingleton<GameInputController>
{
	/// <summary>
	/// The gesture in progress. Most press handlers start a new command only from None, and
	/// AbortCurrentCommand maps each value to its Finish method.
	/// </summary>
	public enum ECommand
	{
		None,
		SelectionRect,
		PathMove,
		PointMove,
		MoveMap,
		Rotate,
		FormationLineMove,
		DragUnit,
		PointMoveAndRotate
	}

	/// <summary>
	/// Search radius passed to NavMesh.SamplePosition whenever a clicked or dragged point is
	/// snapped onto the walkable unit area.
	/// </summary>
	private const float TOUCH_ACCURACY = 20f;

	/// <summary>
	/// Turn angle in degrees between the last path segment and the new one; above it, trailing
	/// control points of a drawn path are dropped so the path can cut the corner.
	/// </summary>
	private const float MinAngleForControlPoint = 30f;

	private ECommand currentCommand = ECommand.None;

	/// <summary>
	/// Current selection. ApplySelectionArray caps it at 15 units, and many actions index [0], so
	/// they expect a non-empty selection.
	/// </summary>
	[NonSerialized]
	public List<GOAP.UnitModel> selectedUnits = new List<GOAP.UnitModel>(15);

	/// <summary>
	/// Scratch list for building the next selection. ApplySelectionArray swaps it with
	/// selectedUnits, so the two list objects trade roles on each apply, and callers clear it
	/// before filling it.
	/// </summary>
	[NonSerialized]
	public List<GOAP.UnitModel> selectedUnitsTemp = new List<GOAP.UnitModel>(15);

	private Vector2 downPositionSelectionRect;

	private bool isSelectionRectStarted;

	/// <summary>
	/// Handle of the pending UnityTimer long-press timeout, or -1 when none is pending; the Finish
	/// methods remove it only when it is &gt;= 0.
	/// </summary>
	private int timeoutLongClick = -1;

	/// <summary>
	/// Unit hovered on the previous OnPointerMove, so FadeoutArrow fires only when the hover moves
	/// to a different unit.
	/// </summary>
	private GOAP.UnitModel lastHighlightedUnit;

	/// <summary>
	/// Time of the last press, shared by left and right presses for double-click detection.
	/// </summary>
	private float lastMouseDownTime;

	private GOAP.UnitModel lastMouseDownUnit;

	/// <summary>
	/// False until a path drag has moved 40 map units from its start; the first accepted move then
	/// freezes the unit, and later moves redraw its arrow.
	/// </summary>
	private bool pathStartedPathMove;

	private UIText rectangleSelectionRect;

	/// <summary>
	/// Formation offsets from GroupFormation.UpdatePlaceholders, parallel by index to
	/// selectionHighlight; x orders units along the row and y gives their depth.
	/// </summary>
	private readonly List<Vector2> groupPlaceholders = new List<Vector2>(15);

	/// <summary>
	/// Per-index smoothing state for the formation-line preview; both lists are cleared when a
	/// formation line starts.
	/// </summary>
	private readonly List<Vector3> lastDirections = new List<Vector3>(15);

	private readonly List<Vector2> lastPosition = new List<Vector2>(15);

	/// <summary>
	/// Points of the path being drawn. MoveUnitWithFire also uses it as the buffer for arrow
	/// points, so any move order overwrites whatever path it held.
	/// </summary>
	private readonly List<Vector2> pointsPathMove = new List<Vector2>(250);

	private readonly List<FormationPlaceholder> selectionHighlight = new List<FormationPlaceholder>(15);

	/// <summary>
	/// Line drawn for FormationLineMove. It is updated every frame, and it is replaced on each new
	/// line and after a line is handed to an AI division as its defense frontline.
	/// </summary>
	private GameInputFormationLine formationLine;

	/// <summary>
	/// Screen-space offset from the cursor to the grabbed unit's nearest dot; later cursor
	/// positions subtract it so the drawn path starts at the unit, not under the cursor.
	/// </summary>
	private Vector3 mouseOffsetPathMove;

	private GroupFormation groupFormation;

	private Vector3 mousePos;

	private Vector3 lastFrameMousePos;

	private RaycastHit terrainMouseHit;

	private RaycastHit lastFrameTerrainMouseHit;

	/// <summary>
	/// Map-space offset from the cursor's terrain hit to the unit position at grab time, so a
	/// dragged unit does not jump to the cursor.
	/// </summary>
	private Vector2 mouseOffsetDragUnit;

	/// <summary>
	/// Becomes true once the drag target is at least 15 units from the unit; only then does the
	/// unit follow.
	/// </summary>
	private bool isActiveDragUnit;

	/// <summary>
	/// Terrain point of the last right press. It anchors point moves, the retreat-area check and
	/// the point-move-and-rotate layout.
	/// </summary>
	private Vector3 lastWorldRightDown;

	private Matrix4x4 matrixPointMove;

	/// <summary>
	/// Right-click target after flattening and navmesh snapping in CheckCommandPointMove.
	/// </summary>
	private Vector3 targetPointMove;

	private Matrix4x4 matrixPointMoveAndRotate;

	/// <summary>
	/// Map-space root of the formation line, taken from targetPointMove when a point move turns
	/// into a line and then read back from formationLine.RootPoint.
	/// </summary>
	private Vector2 startPointFormationLine;

	/// <summary>
	/// Merge bookkeeping keyed by division id. The list holds brigade ids, and its first entry is
	/// the merge target while the others push toward it; entries are removed as pushes complete or
	/// units die.
	/// </summary>
	Dictionary<uint, List<uint>> combineCache = new Dictionary<uint, List<uint>>();

	/// <summary>
	/// Raised by ApplySelectionArray with the new selectedUnits only when membership changed.
	/// Active commands subscribe to it to refresh or abort.
	/// </summary>
	public event Action<List<GOAP.UnitModel>> OnSelectionChanged;

	/// <summary>
	/// Creates the hosting GameObject with this component attached.
	/// </summary>
	public static void Init()
	{
		new GameObject("InputController", typeof(GameInputController));
	}

	/// <summary>
	/// Takes an initial terrain ray and mouse sample so that the first Update has valid
	/// previous-frame values to compare against.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		formationLine = new GameInputFormationLine(Arrow.EType.SelectionLine);
		RaycastUtil.MouseToTerrain(out terrainMouseHit);
		mousePos = Input.mousePosition;
		lastFrameTerrainMouseHit = terrainMouseHit;
	}

	override public void Destroy()
	{
		// Drops every subscriber before the singleton is torn down.
		OnSelectionChanged = null;
		base.Destroy();
	}

	public ECommand CurrentCommand => currentCommand;

	/// <summary>
	/// Toggles movement mode for the whole selection, decided by the first unit only. If the first
	/// walks, every unit is set to Run; otherwise every unit is set to Walk, and units leaving a
	/// non-walk mode show a notification. Example: first unit Run and second unit Walk gives all
	/// Walk, with the notification only on the first unit.
	/// </summary>
	public void RunAction()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
				return;
		}

		EMovementMode play = selectedUnits[0].movementMode == EMovementMode.Walk ? EMovementMode.Run : EMovementMode.Walk;
		int count = selectedUnits.Count;
		for (int i = 0; i < count; i++)
		{
			GOAP.UnitModel unit = selectedUnits[i];
			if (play == EMovementMode.Walk && unit.movementMode != EMovementMode.Walk)
			{
				unit.SendBattleHudMessage("ShowRunNotification");
			}
			unit.MovementMode = play;
		}
	}

	/// <summary>
	/// Stops the selection while keeping each unit's Retreating flag and target: both are saved
	/// before Idle and written back after it. haltTime is set to now plus skirmishersHaltDelay.
	/// Does nothing while a selection rect, path move or point move is in progress.
	/// </summary>
	public void HaltAction()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
			case ECommand.PathMove:
			case ECommand.PointMove:
				return;
			default:
				int count = selectedUnits.Count;
				for (int i = 0; i < count; i++)
				{
					bool retreatFlag = selectedUnits[i].flags[(int) EUnitState.Retreating];
					var savedTarget = selectedUnits[i].target;
					selectedUnits[i].Idle();
					selectedUnits[i].flags[(int) EUnitState.Retreating] = retreatFlag;
					selectedUnits[i].target = savedTarget;
					selectedUnits[i].haltTime = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.skirmishersHaltDelay;
				}

				break;
		}
	}

	/// <summary>
	/// Toggles Hold for the selection. If any unit already holds, the press releases; otherwise
	/// every unit not yet holding is put on hold. A unit is released only after its lastHoldTime
	/// has passed. Example: holdResetDelay 2, hold set at t=10 gives lastHoldTime 12, so a release
	/// press at t=11 leaves that unit holding.
	/// </summary>
	public void HoldAction()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
			case ECommand.PathMove:
			case ECommand.PointMove:
				return;
			default:
				bool isActivateHold = true;
				var count = selectedUnits.Count;
				for (int i = 0; i < count; i++)
				{
					if (selectedUnits[i].State(EUnitState.HoldingPosition))
					{
						isActivateHold = false;
						break;
					}
				}

				for (int i = 0; i < count; i++)
				{
					GOAP.UnitModel unit = selectedUnits[i];
					if (isActivateHold)
					{ // Activate HoldingPosition state
						if (!unit.State(EUnitState.HoldingPosition))
						{
							// The condition is created per unit and released right after the
							// check; the planner is asked to hold only when the unit does not
							// already satisfy it.
							var holdCondition = GOAP.Condition.HoldCondition.Create(unit);
							if (!holdCondition.IsComplete())
							{
								GOAP.Planner.instance.HoldPosition(unit, true);
							}
							holdCondition.Release();
							selectedUnits[i].lastHoldTime = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.holdResetDelay;
						}
					}
					else if (selectedUnits[i].lastHoldTime < RuntimeVars.realtimeSinceStartup)
					{ // Deactivate HoldingPosition state
						unit.Idle();
					}
				}

				break;
		}
	}

	/// <summary>
	/// Treats the first selected unit as a scout and pushes it back only when its owner unit can
	/// still be found.
	/// </summary>
	public void PushScoutAction()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
				return;
		}

		AbortCurrentCommand();

		GOAP.ScoutModel scout = (GOAP.ScoutModel)selectedUnits[0];
		GOAP.UnitModel ownerUnit = GOAP.UnitManager.instance.GetContainsUnit(scout.ownerUnitID);
		if (ownerUnit != null)
		{
			GOAP.Planner.instance.PushScout(scout);
		}
	}

	/// <summary>
	/// Unlike the other actions, a running selection rect is left alone here; any other command is
	/// aborted before a scout is created from the first selected unit and the panel is refreshed.
	/// </summary>
	public void PopScoutAction()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
				break;
			default:
				AbortCurrentCommand();
				break;
		}

		selectedUnits[0].CreateScout();
		BattleUIController.instance.pages.general.UpdateContent();
	}

	public void SplitDivisionAction()
	{
		AbortCurrentCommand();

		GOAP.DivisionModel division = (GOAP.DivisionModel)selectedUnits[0];

		GOAP.UnitManager.instance.SplitDivision(division);
	}

	/// <summary>
	/// Chooses a merge target, then orders every other selected brigade to push into it. An
	/// existing unit under the division id is the target, but an invalid one cancels the action.
	/// Otherwise the target is the cached first entry, or for a single selection the nearest other
	/// valid infantry of the division, or else the first selected unit. Example: A alone in
	/// division 7 with no cache, nearest infantry B: the list becomes [B, A] and A pushes into B.
	/// </summary>
	public void CombineDivisionAction()
	{
		AbortCurrentCommand();

		var unit = selectedUnits[0];
		var unitsCount = selectedUnits.Count;
		var divisionId = unit.DivisionId;

		var target = GOAP.UnitManager.instance.GetUnit(divisionId);
		if (target != null)
		{
			if (!target.IsValid) 
			{
				return;
			}    
		}
		else 
		{
			// The cache list is created on first use for the division and kept, so later presses
			// reuse the same target.
			if (!combineCache.TryGetValue(divisionId, out var combineList)) 
			{
				combineList = new List<uint>(unitsCount);
				combineCache.Add(divisionId, combineList);
			}
			if (combineList.Count != 0)
			{
				target = GOAP.UnitManager.instance.GetContainsUnit(combineList[0]);
			}
			else if (unitsCount == 1)
			{
				var units = GOAP.UnitManager.instance.units;
				var count = GOAP.UnitManager.instance.unitsCount;
				for (int i = 0; i < count; i++) 
				{
					var other = units[i];
					if (other.DivisionId != divisionId || !other.IsValid 
						|| other.id == unit.id || other.kind != EUnitKind.Infantry) 
					{
						continue;
					}
					if (target == null || target.Distance(unit) > other.Distance(unit))
					{
						target = other;
					}
				}
				combineList.Add(target.id);
			}
			else {						
				target = unit;						
			}
			// Every selected id is recorded without duplicates; the target's own id, if selected,
			// is skipped in the push loop below.
			for (int i = 0; i < unitsCount; i++) {
				var id = selectedUnits[i].id;
				if (!combineList.Contains(id))
				{
					combineList.Add(id);
				}
			}
		}
		for (int i = 0; i < unitsCount; i++) {
			var other = selectedUnits[i];
			if (other.id == target.id) 
			{
				continue;
			}
			var move = ((GOAP.BrigadeModel)other).PushBrigade(target);
			// Both completion and death route to OnPushBrigadeDeath, which prunes the cache.
			move.onActionComplete += OnPushBrigadeComplete;		
			other.OnDeath += OnPushBrigadeDeath;			
		}
	}

	/// <summary>
	/// Same target choice as CombineDivisionAction, without touching the cache and without the
	/// division-id lookup. Returns null for a single selection when no other valid infantry shares
	/// the division.
	/// </summary>
	public GOAP.UnitModel CombineTarget() {
		var unitsCount = selectedUnits.Count;
		var unit = selectedUnits[0];
		var divisionId = unit.DivisionId;
		if (combineCache.TryGetValue(divisionId, out var combineList) && combineList.Count > 0) {
			return GOAP.UnitManager.instance.GetContainsUnit(combineList[0]);
		}
		if (unitsCount != 1) {
			return unit;
		}
		var units = GOAP.UnitManager.instance.units;
		var count = GOAP.UnitManager.instance.unitsCount;
		GOAP.UnitModel target = null;
		for (int i = 0; i < count; i++) 
		{
			var other = units[i];
			if (other.DivisionId != divisionId || !other.IsValid 
				|| other.id == unit.id || other.kind != EUnitKind.Infantry) 
			{
				continue;
			}
			if (target == null || target.Distance(unit) > other.Distance(unit))
			{
				target = other;
			}
		}
		return target;
	}

	/// <summary>
	/// Unsubscribes, then removes the unit from its division's merge list. Once only one id remains
	/// (the target), the list is cleared so the next combine picks afresh. Example: [B, A], A
	/// finishes, leaving [B], which is then cleared.
	/// </summary>
	void OnPushBrigadeDeath(GOAP.UnitModel model) {
		model.OnDeath -= OnPushBrigadeDeath;
		if (combineCache.TryGetValue(model.DivisionId, out var combineList)) {
			combineList.Remove(model.id);
			if (combineList.Count == 1) {
				combineList.Clear();
			}
		}
	}

	/// <summary>
	/// Completion is handled like death whether or not the push was canceled.
	/// </summary>
	void OnPushBrigadeComplete(GOAP.UnitModel unit, bool isCanceled) {
		OnPushBrigadeDeath(unit);
	}

	/// <summary>
	/// Sends each selected unit to the retreat area that TerrainModifiersManager picks for it.
	/// </summary>
	public void RetreatAction()
	{
		int count = selectedUnits.Count;
		for (int i = 0; i < count; i++)
		{
			GOAP.UnitModel unit = selectedUnits[i];

			GOAP.Planner.instance.MoveToRetreatArea(unit,
				TerrainModifiersManager.instance.RetreatAreaTarget(unit), true);
		}
	}

	/// <summary>
	/// Flips artillery supply on selected supply units only; other kinds are skipped. Bound to the
	/// fixed T key in Update.
	/// </summary>
	public void SupplyArtilleryAction() {
		for (var i = selectedUnits.Count - 1; i >= 0; i--) {
			var unit = selectedUnits[i];
			if (unit.kind == EUnitKind.Supply) {
				var model = (GOAP.SupplyModel)unit;
				model.SupplyArtillery = !model.SupplyArtillery;
			}
		}		
	}

	public void SupplyInfantryAction() {
		for (var i = selectedUnits.Count - 1; i >= 0; i--) {
			var unit = selectedUnits[i];
			if (unit.kind == EUnitKind.Supply) {
				var model = (GOAP.SupplyModel)unit;
				model.SupplyInfantry = !model.SupplyInfantry;
			}
		}
	}

	/// <summary>
	/// Each unit flips its own hold-fire state, so a mixed selection ends up mixed the other way.
	/// </summary>
	public void HoldFireAction()
	{
		for (var i = selectedUnits.Count - 1; i >= 0; i--) {
			var unit = selectedUnits[i];
			if (unit.flags[(int) EUnitState.HoldingFire]) {
				unit.CancelHoldFire();
			} else {
				unit.HoldFire();
			}
		}
	}

	[UsedImplicitly]
	private void Update()
	{
		// Previous-frame values are shifted before sampling, so the movement checks below compare
		// this frame against the last.
		lastFrameMousePos = mousePos;
		mousePos = Input.mousePosition;
		lastFrameTerrainMouseHit = terrainMouseHit;
		RaycastUtil.MouseToTerrain(out terrainMouseHit);

		// Runs even while input is locked, so the line keeps drawing.
		formationLine.Update();

		// While the UI locks input, any command is aborted and no input is read.
		if (BattleUIController.instance.IsInputLocked)
		{
			if (currentCommand != ECommand.None)
			{
				AbortCurrentCommand();
			}

			return;
		}

		// Releases are handled before the per-command updates so a release ends a command before
		// it would advance again this frame.
		if (Input.GetMouseButtonUp(0))
		{
			OnLeftMouseUp();
		}
		if (Input.GetMouseButtonUp(1))
		{
			OnRightMouseUp();
		}
		if (Input.GetMouseButtonUp(2))
		{
			OnMiddleMouseUp();
		}

		// Commands that track held buttons or keys themselves update every frame.
		switch (currentCommand)
		{
			case ECommand.FormationLineMove:
				UpdateFormationLineMove(false);
				break;
			case ECommand.Rotate:
				UpdateRotate();
				break;
			case ECommand.SelectionRect:
				UpdateSelectionRect();
				break;
			case ECommand.DragUnit:
				UpdateDragUnit();
				break;
		}

		// These commands re-layout only when the terrain point under the cursor actually changed.
		if (lastFrameTerrainMouseHit.point != terrainMouseHit.point)
		{
			switch (currentCommand)
			{
				case ECommand.PointMoveAndRotate:
					OnTerrainMouseMovePointMoveAndRotate();
					break;
				case ECommand.PointMove:
					OnTerrainMouseMovePointMove();
					break;
				case ECommand.PathMove:
					OnTerrainMouseMovePathMove();
					break;
			}
		}

		if (mousePos != lastFrameMousePos)
		{
			switch (currentCommand)
			{
				case ECommand.MoveMap:
					OnMouseMoveMoveMap();
					break;
			}
		}

		// During a drawing command the halt key cancels it and clears arrows; otherwise it mirrors
		// the Halt or Hold button and acts only when that button is visible and enabled, with Halt
		// preferred.
		if (Input.GetKeyDown(UserControlsController.currentConfig.halt))
		{
			if (currentCommand == ECommand.PathMove ||
				currentCommand == ECommand.Rotate ||
				currentCommand == ECommand.PointMove ||
				currentCommand == ECommand.FormationLineMove)
			{
				for (var i = 0; i < selectedUnits.Count; i++) {
					selectedUnits[i].CleanupArrow();
				}
				AbortCurrentCommand();
			}
			else
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsHaltButtonVisible())
				{
					if (UI.Battle.General.Actions.ButtonsContainer.IsHaltButtonEnabled())
					{
						HaltAction();
					}
				}
				else if (UI.Battle.General.Actions.ButtonsContainer.IsHoldButtonVisible())
				{
					if (UI.Battle.General.Actions.ButtonsContainer.IsHoldButtonEnabled())
					{
						HoldAction();
					}
				}
			}
		}

		// Toggles pause in an active mission: speed 0 becomes 5, and any other speed becomes 0.
		if (Input.GetKeyDown(UserControlsController.currentConfig.play) &&
		    BattleLogic.instance.missionManager.CurrentMission.Active)
		{
			if (BattleLogic.instance.GameSpeed == 0f)
			{
				BattleLogic.instance.GameSpeed = 5f;
			}
			else
			{
				BattleLogic.instance.GameSpeed = 0f;
			}
		}

		if (Input.GetKeyDown(UserControlsController.currentConfig.movementMode) &&
			UI.Battle.General.Actions.ButtonsContainer.IsMovementModeButtonVisible())
		{
			if (UI.Battle.General.Actions.ButtonsContainer.IsMovementModeButtonEnabled())
			{
				RunAction();
			}
		}

		// Charge and fallback reuse the UI button handlers and need exactly one selected unit;
		// fallback also needs the unit's fallback ability.
		if (Input.GetKeyDown(UserControlsController.currentConfig.charge) &&
		    BattleLogic.instance.missionManager.CurrentMission.Active &&
		    selectedUnits.Count == 1)
		{
			BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.OnChargeClick();
		}

		if (Input.GetKeyDown(UserControlsController.currentConfig.fallback) &&
		    BattleLogic.instance.missionManager.CurrentMission.Active &&
		    selectedUnits.Count == 1 &&
			selectedUnits[0].abilProps.fallback)
		{
			BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.OnFallbackClick();
		}

		// Rotation by key starts only from idle with a single unit; UpdateRotate ends it when the
		// key is released.
		if (Input.GetKeyDown(UserControlsController.currentConfig.rotate) &&
			selectedUnits.Count == 1 &&
			currentCommand == ECommand.None)
		{
			StartCommandRotate();
		}
		   
		// Pop is preferred when its button is visible; push is tried only otherwise.
		if (Input.GetKeyDown(UserControlsController.currentConfig.detachAttachSkirmishers))
		{
			if (UI.Battle.General.Actions.ButtonsContainer.IsPopScoutButtonVisible())
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsPopScoutButtonEnabled())
				{
					PopScoutAction();
				}
			}
			else if (UI.Battle.General.Actions.ButtonsContainer.IsPushScoutButtonVisible())
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsPushScoutButtonEnabled())
				{
					PushScoutAction();
				}
			}
		}

		// Split is preferred when its button is visible; combine is tried only otherwise.
		if (Input.GetKeyDown(UserControlsController.currentConfig.mergeUnmergeDivision))
		{
			if (UI.Battle.General.Actions.ButtonsContainer.IsSplitButtonVisible())
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsSplitButtonEnabled())
				{
					SplitDivisionAction();
				}
			}
			else if (UI.Battle.General.Actions.ButtonsContainer.IsCombineButtonVisible())
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsCombineButtonEnabled())
				{
					CombineDivisionAction();
				}
			}
		}

		if (Input.GetKeyDown(UserControlsController.currentConfig.retreat))
		{
			if (UI.Battle.General.Actions.ButtonsContainer.IsRetreatButtonVisible())
			{
				if (UI.Battle.General.Actions.ButtonsContainer.IsRetreatButtonEnabled())
				{
					RetreatAction();
				}
			}
		}

		if (Input.GetKeyDown(UserControlsController.currentConfig.viewMode))
		{
			BattleUIController.instance.pages.general.rightBottomPanel.cameraSwitch.Switch();
		}

		if (Input.GetKeyDown(UserControlsController.currentConfig.mountDismount) &&
			BattleLogic.instance.missionManager.CurrentMission.Active)
		{
			BattleUIController.instance.pages.general.unitActionsPanel.actionButtons.OnDismountClick();
		}

        if (Input.GetKeyDown(UserControlsController.currentConfig.holdFire))
        {
            if (UI.Battle.General.Actions.ButtonsContainer.IsHoldFireButtonVisible())
            {
                if (UI.Battle.General.Actions.ButtonsContainer.IsHoldFireButtonEnabled())
                {
                    HoldFireAction();
                }
            }
        }

		if (Input.GetKeyDown(UserControlsController.currentConfig.missionInfo) &&
		BattleLogic.instance.missionManager.CurrentMission.Active)
		{
			BattleUIController.instance.windows.battleProgress.Open(BattleUIController.instance.windowsController);
		}

		// Supply toggles use fixed keys rather than the user control configuration.
		if (Input.GetKeyDown(KeyCode.T))
		{
			SupplyArtilleryAction();
		}

		if (Input.GetKeyDown(KeyCode.Y))
		{
			SupplyInfantryAction();
		}
	}

	#region Selection

	/// <summary>
	/// Rebuilds the selection without the unit and applies it; returns false and changes nothing
	/// when the unit was not selected.
	/// </summary>
	public bool RemoveFromSelection(GOAP.UnitModel unit)
	{
		if (!IsSelectedByPlayer(unit))
		{
			return false;
		}

		selectedUnitsTemp.Clear();

		int count = selectedUnits.Count;
		for (int i = 0; i < count; i++)
		{
			GOAP.UnitModel unitSeen = selectedUnits[i];
			if (unitSeen == unit)
			{
				continue;
			}

			selectedUnitsTemp.Add(unitSeen);
		}

		ApplySelectionArray();

		return true;
	}

	#endregion

	/// <summary>
	/// Ends the active command through its own Finish method, so its listeners, timers and previews
	/// are released. A formation line aborted this way is always hidden; None returns at once and
	/// an unexpected value throws.
	/// </summary>
	public void AbortCurrentCommand()
	{
		switch (currentCommand)
		{
			case ECommand.SelectionRect:
				FinishCommandSelectionRect();
				break;
			case ECommand.PathMove:
				FinishCommandPathMove();
				break;
			case ECommand.PointMove:
				FinishCommandPointMove();
				break;
			case ECommand.MoveMap:
				FinishCommandMoveMap();
				break;
			case ECommand.Rotate:
				FinishCommandRotate();
				break;
			case ECommand.FormationLineMove:
				FinishCommandFormationLineMove(true);
				break;
			case ECommand.DragUnit:
				FinishCommandDragUnit();
				break;
			case ECommand.PointMoveAndRotate:
				FinishCommandPointMoveAndRotate();
				break;
			case ECommand.None:
				return;
			default:
				throw new Exception("Unknown command " + currentCommand);
		}
	}

	public bool IsSelectedByPlayer(GOAP.UnitModel unit)
	{
		return selectedUnits.Contains(unit.id);
	}

	/// <summary>
	/// Truncates the pending list to 15 units, swaps the two lists, then diffs old against new so
	/// Selected is flipped only on units whose membership changed. The event and the fortification
	/// update fire only on a real change. Example: [A, B] to [B, C] deselects A and selects C; the
	/// same set in a new order fires nothing.
	/// </summary>
	public void ApplySelectionArray()
	{
		while (selectedUnitsTemp.Count > 15)
		{
			selectedUnitsTemp.RemoveAt(selectedUnitsTemp.Count - 1);
		}

		// After the swap, selectedUnitsTemp holds the old selection.
		var temp = selectedUnitsTemp;
		var selected = selectedUnits;
		selectedUnits = temp;
		selectedUnitsTemp = selected;

		bool selectionChanged = false;
		GOAP.UnitModel unit;
		int count = selected.Count;
		for (int i = 0; i < count; i++)
		{
			unit = selected[i];
			if (!temp.Contains(unit.id))
			{
				unit.Selected = false;
				selectionChanged = true;
			}
		}

		count = temp.Count;
		for (int i = 0; i < count; i++)
		{
			unit = temp[i];
			if (!selected.Contains(unit.id))
			{
				unit.Selected = true;
				selectionChanged = true;
			}
		}

		if (selectionChanged)
		{
			OnSelectionChanged?.Invoke(selectedUnits);
			FortificationsManager.instance.UpdateSelection(selectedUnits);
		}
	}

	public void ResetSelection()
	{
		selectedUnitsTemp.Clear();
		ApplySelectionArray();
	}

	/// <summary>
	/// Hover feedback only in battle mode, with no command active and no modifier key held. Without
	/// a passed unit it picks one at the mouse, and it fades the arrow of an own, non-retreating,
	/// unlocked unit when the hover changes unit.
	/// </summary>
	public void OnPointerMove(GOAP.UnitModel unit)
	{
		if (BattleUIController.instance.pages.general.Mode != UI.Battle.General.RootController.EMode.Battle)
		{
			return;
		}
		if (currentCommand != ECommand.None)
		{
			return;
		}
		bool altIsDown = IOUtil.IsAltDown;
		bool ctrlIsDown = IOUtil.IsControlDown;
		bool shiftIsDown = IOUtil.IsShiftDown;

		if (!altIsDown && !ctrlIsDown && !shiftIsDown)
		{
			if (unit == null)
			{
				unit = GetUnitAtMouse(true);
			}
			if (unit != null && lastHighlightedUnit != unit)
			{
				if (unit.side == RuntimeVars.playerSide && !unit.flags[(int) EUnitState.Retreating] && !unit.Locked)
				{
					unit.FadeoutArrow();
				}
			}
			lastHighlightedUnit = unit;
		}
	}

	/// <summary>
	/// Routes UI pointer presses by button; the unit is the one under the pointer, if any.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData, GOAP.UnitModel unit)
	{
		switch (eventData.button)
		{
			case PointerEventData.InputButton.Left:
				OnLeftMouseDown(eventData, unit);
				break;
			case PointerEventData.InputButton.Middle:
				OnMiddleMouseDown(unit);
				break;
			case PointerEventData.InputButton.Right:
				OnRightMouseDown(eventData, unit);
				break;
		}
	}

	/// <summary>
	/// Left press from idle. With no modifier: empty ground clears the selection and, in
	/// deployment, tries to place the chosen list unit, or in battle starts a selection rect; an
	/// own unit is double-clicked, dragged, selected or given a path depending on mode and input
	/// scheme. Ctrl alone starts a toggle-selection rect in battle.
	/// </summary>
	private void OnLeftMouseDown(PointerEventData eventData, GOAP.UnitModel unit)
	{
		if (currentCommand != ECommand.None)
		{
			return;
		}

		// A unit that may not be selected is dropped, and a permitted unit is looked up near the
		// mouse instead.
		if (unit != null && !AllowedToSelect(unit))
		{
			unit = null;
		}
		if (unit == null)
		{
			unit = GetUnitAtMouse(true);
		}

		Vector3 worldPos = eventData.pointerCurrentRaycast.worldPosition;
		bool altIsDown = IOUtil.IsAltDown;
		bool ctrlIsDown = IOUtil.IsControlDown;
		bool shiftIsDown = IOUtil.IsShiftDown;
		if (!altIsDown && !ctrlIsDown && !shiftIsDown)
		{
			if (unit == null)
			{
				lastMouseDownUnit = null;
				lastMouseDownTime = RuntimeVars.realtimeSinceStartup;

				ResetSelection();

				if (BattleUIController.instance.pages.general.Mode ==
				    UI.Battle.General.RootController.EMode.Deployment)
				{
					UI.Battle.General.Deployment.RootController deployment =
						BattleUIController.instance.pages.general.deployment;

					UI.Battle.General.Deployment.AreaElement area = deployment.SelectedArea;
					// A click outside the selected spawn area lets deployment switch areas instead
					// of placing.
					if (!area.Area.transform.Contains(worldPos))
					{
						deployment.CheckAreaClick(worldPos);
						return;
					}

					UI.Battle.General.Deployment.UnitsList.ISelectableElement elementUnit = deployment.unitsList.SelectedElement;
					if (elementUnit == null)
					{
						return;
					}

					// The point is flattened, snapped to the navmesh within TOUCH_ACCURACY and
					// must still lie inside the area after snapping.
					worldPos.y = 0f;

					NavMeshHit navHit;
					if (!NavMesh.SamplePosition(worldPos, out navHit, TOUCH_ACCURACY, NavMeshArea.UnitAreaMask))
					{
						return;
					}

					worldPos = navHit.position;
					if (!area.Area.transform.Contains(worldPos))
					{
						return;
					}

					UnitModelInitData unit2 = elementUnit.Unit;
					// Free slots are brigadesCount minus SpawnedUnitsCount. Example: 6 slots with
					// 5 spawned and a unit needing 2 means it is not placed.
					if (area.Area.brigadesCount - area.SpawnedUnitsCount < unit2.SpawnSlotsCount)
					{
						return;
					}

					unit2.position = worldPos;
					unit2.rotation = area.Area.transform.eulerAngles.y;
					GOAP.UnitManager.instance.CreateUnit(unit2);
				}
				else
				{
					StartCommandSelectionRect(unit);
					lastMouseDownTime = RuntimeVars.realtimeSinceStartup;
				}
			}
			else
			{
				if (unit.side == RuntimeVars.playerSide)
				{
					bool doubleClick;
					// A second press on the same unit within leftMouseDoubleClickDelay is a double
					// click; it clears lastMouseDownUnit so a third press starts a new pair.
					if (RuntimeVars.realtimeSinceStartup - lastMouseDownTime <
						UserControlsController.currentConfig.leftMouseDoubleClickDelay &&
						lastMouseDownUnit == unit)
					{
						doubleClick = true;
						lastMouseDownUnit = null;
					}
					else
					{
						doubleClick = false;
						lastMouseDownUnit = unit;
						lastMouseDownTime = RuntimeVars.realtimeSinceStartup;
					}

					int count = selectedUnits.Count;
					if (SavedConfigManager.currentOptions.alwaysLos)
					{
						GOAP.UnitManager.instance.HighlightUnitLos(unit);
					}

					// A double click idles the whole selection in battle and is ignored in
					// deployment.
					if (doubleClick)
					{
						if (BattleUIController.instance.pages.general.Mode ==
						    UI.Battle.General.RootController.EMode.Deployment)
						{
							return;
						}

						for (int i = 0; i < count; i++)
						{
							selectedUnits[i].Idle();
						}
					}
					else
					{
						// A single press drags in deployment. With the new input scheme the first
						// press only selects the unit and a press on an already selected unit
						// starts a path; the old scheme always starts a path.
						if (BattleUIController.instance.pages.general.Mode ==
						    UI.Battle.General.RootController.EMode.Deployment)
						{
							StartCommandDragUnit(unit);
						}
						else if (UserControlsController.currentConfig.inputScheme == EInputScheme.New)
						{
							if (selectedUnits.Contains(unit.id))
							{
								StartCommandPathMove(unit);
							}
							else
							{
								selectedUnitsTemp.Clear();
								if (unit.side == RuntimeVars.playerSide)
								{
									selectedUnitsTemp.Add(unit);
								}
								ApplySelectionArray();
							}
						}
						else
						{
							StartCommandPathMove(unit);
						}
					}
				}
			}
		}
		else if (!altIsDown && ctrlIsDown && !shiftIsDown)
		{ // Ctrl only is pressed
			if (BattleUIController.instance.pages.general.Mode ==
			    UI.Battle.General.RootController.EMode.Deployment)
			{
				return;
			}

			StartCommandSelectionRect(unit);
		}
	}

	/// <summary>
	/// Middle press starts map panning only from idle; the middle release ends it.
	/// </summary>
	private void OnMiddleMouseDown(GOAP.UnitModel unit)
	{
		switch (currentCommand)
		{
			case ECommand.None:
				StartCommandMoveMap();
				break;
		}
	}

	/// <summary>
	/// Right press. It cancels line or path drawing; in deployment it removes the clicked unit; in
	/// battle a click on an enemy issues attack orders, and otherwise the selection is sent to the
	/// retreat area or a point move starts.
	/// </summary>
	private void OnRightMouseDown(PointerEventData eventData, GOAP.UnitModel unit)
	{
		if (unit != null && !AllowedToSelect(unit))
		{
			unit = null;
		}
		if (unit == null)
		{
			unit = GetUnitAtMouse(true);
		}

		// A right press while a line or path is being drawn cancels it and clears the selection's
		// arrows.
		if (currentCommand == ECommand.FormationLineMove || currentCommand == ECommand.PathMove)
		{
			for (var i = 0; i < selectedUnits.Count; i++) {
				selectedUnits[i].CleanupArrow();
			}
			AbortCurrentCommand();
			return;
		}

		if (currentCommand != ECommand.None)
		{
			return;
		}

		if (BattleUIController.instance.pages.general.Mode == UI.Battle.General.RootController.EMode.Deployment)
		{
			if (unit != null)
			{
				GOAP.UnitManager.instance.RemoveUnitImmediate(unit);
			}

			return;
		}

		RaycastHit terrainHit;
		if (!RaycastUtil.MouseToTerrain(out terrainHit))
		{
			return;
		}

		// Kept for CheckCommandPointMove, the retreat-area test and the point-move-and-rotate
		// anchor.
		lastWorldRightDown = terrainHit.point;
		bool altIsDown = IOUtil.IsAltDown;
		bool ctrlIsDown = IOUtil.IsControlDown;
		bool shiftIsDown = IOUtil.IsShiftDown;
		if (!altIsDown && !ctrlIsDown && !shiftIsDown)
		{
			if (unit != null)
			{
				bool doubleClick;
				// Same double-click rule as the left button, using the same shared state and
				// delay.
				if (RuntimeVars.realtimeSinceStartup - lastMouseDownTime <
					UserControlsController.currentConfig.leftMouseDoubleClickDelay &&
					lastMouseDownUnit == unit)
				{
					doubleClick = true;
					lastMouseDownUnit = null;
				}
				else
				{
					doubleClick = false;
					lastMouseDownUnit = unit;
					lastMouseDownTime = RuntimeVars.realtimeSinceStartup;
				}

				int count = selectedUnits.Count;

				// An enemy click orders every selected unit except generals, artillery and supply.
				// Melee-only units, or any unit targeting artillery, charge on a permitted double
				// click and chase otherwise. Others charge on a double click; a fortified unit or
				// one holding position only targets within attack range; the rest make a ranged
				// attack unless friendly fire blocks it or PlayerRangeAttackCancel refuses.
				if (unit.side != RuntimeVars.playerSide)
				{
					bool showFriendlyNotification = false;
					bool showChargeNotification = false;
					for (int i = 0; i < count; i++)
					{
						var playerUnit = selectedUnits[i];

						if (playerUnit.kind == EUnitKind.General || playerUnit.kind == EUnitKind.Artillery ||
						    playerUnit.kind == EUnitKind.Supply)
						{
							continue;
						}

						showFriendlyNotification = true;

						// Grouped infantry that charges or starts a ranged attack makes the whole
						// selection leave its groups after the loop.
						var isBrigade = playerUnit.kind == EUnitKind.Infantry && playerUnit.groupFormation != null;
						if (playerUnit.isMeleeOnly || unit.kind == EUnitKind.Artillery)
						{
							if (doubleClick && playerUnit.abilProps.charge && playerUnit.IsChargeAvailable(unit) &&
							    UserControlsController.currentConfig.chargeOnRDC)
							{
								GOAP.Planner.instance.ManualCharge(playerUnit, unit, true);
							}
							else
							{
								GOAP.Planner.instance.ManualChaseTarget(playerUnit, unit, true);
							}
						}
						else if (doubleClick && playerUnit.abilProps.charge && playerUnit.IsChargeAvailable(unit) &&
						         UserControlsController.currentConfig.chargeOnRDC)
						{
							if (isBrigade) {
								showChargeNotification = true;
							}
							GOAP.Planner.instance.ManualCharge(playerUnit, unit, true);
						}
						else if (playerUnit.Fortification != null)
						{
							if (playerUnit.InArea(unit, ERange.InRangeAttackArea))
							{
								playerUnit.SetPlayerTarget(unit);
								// Two-point arrow from shooter centre to target centre.
								List<Vector2> list = new List<Vector2>(2);
								list.Add(playerUnit.rect.center);
								list.Add(unit.rect.center);
								playerUnit.SetArrowData(list, Vector2.zero, true, true, false);

								if (playerUnit.IsBlockedFriendlyFire(unit))
								{
									playerUnit.SendBattleHudMessage("ShowFriendlyFireNotification");
								}
							}
						}
						else if (playerUnit.State(EUnitState.HoldingPosition) &&
						         playerUnit.InArea(unit, ERange.InRangeAttackArea))
						{
							playerUnit.SetPlayerTarget(unit);
							List<Vector2> list = new List<Vector2>(2);
							list.Add(playerUnit.rect.center);
							list.Add(unit.rect.center);
							playerUnit.SetArrowData(list, Vector2.zero, true, true, false);

							if (playerUnit.IsBlockedFriendlyFire(unit))
							{
								playerUnit.SendBattleHudMessage("ShowFriendlyFireNotification");
							}
						}
						else
						{
							ERange attackAreaFlag = ERange.InRangeAttackArea;
							if (playerUnit.Fortification == null)
							{
								attackAreaFlag |= ERange.InRangeAttackSector;
							}
							if (playerUnit.InArea(unit, attackAreaFlag) && playerUnit.IsBlockedFriendlyFire(unit))
							{
								playerUnit.SendBattleHudMessage("ShowFriendlyFireNotification");
							}
							else if (!UnitUtil.PlayerRangeAttackCancel(playerUnit, unit, !unit.IsRetreatingWavering, false))
							{
								if (isBrigade)
								{
									showChargeNotification = true;
								}
								GOAP.Planner.instance.PlayerRangeAttack(playerUnit, unit, true);
							}
						}

						// Every ordered unit gets a fresh chase window of chaseDuration from now.
						playerUnit.attackCancelTime = RuntimeVars.time +
						                              MonoBehaviourSingleton<UnitPreference>.instance
							                              .specialModifiers.chaseDuration;
					}

					// Flags the enemy only when at least one non-support unit was ordered.
					if (showFriendlyNotification) {
						unit.HighlightFlag();
					}

					if (showChargeNotification) {
						for (int i = 0; i < selectedUnits.Count; i++) {
							selectedUnits[i].ExitFromGroup();
						}
					}

					// An enemy click never falls through to the movement orders below; a click on
					// an own unit does.
					return;
				}
			}
			else
			{
				// A ground press resets double-click tracking.
				lastMouseDownUnit = null;
				lastMouseDownTime = RuntimeVars.realtimeSinceStartup;
			}

			if (selectedUnits.Count > 0)
			{
				// A right press inside the player's retreat area sends the selection there; any
				// other point starts a point move if the point passes validation.
				if (MonoBehaviourSingleton<TerrainModifiersManager>.instance.IsRetreatArea(
					RuntimeVars.playerSide, lastWorldRightDown))
				{
					for (int i = selectedUnits.Count - 1; i >= 0; i--)
					{
						GOAP.Planner.instance.MoveToRetreatArea(selectedUnits[i], lastWorldRightDown, true);
					}
				}
				else
				{
					CheckCommandPointMove();
				}
			}
		}
	}

	private void OnLeftMouseUp()
	{
		switch (currentCommand)
		{
			case ECommand.PathMove:
				OnLeftMouseUpPathMove();
				break;
		}
	}

	private void OnMiddleMouseUp()
	{
		switch (currentCommand)
		{
			case ECommand.MoveMap:
				OnMiddleMouseUpMoveMap();
				break;
		}
	}

	private void OnRightMouseUp()
	{
		switch (currentCommand)
		{
			case ECommand.FormationLineMove:
				OnRightMouseUpFormationLineMove();
				break;
			case ECommand.PointMove:
				OnRightMouseUpPointMove();
				break;
			case ECommand.PointMoveAndRotate:
				OnRightMouseUpPointMoveAndRotate();
				break;
		}
	}

	#region Rotate

	/// <summary>
	/// Rotates the first selected unit after taking it out of its group. A selection change ends
	/// the command, and the immediate UpdateRotate finishes and executes at once if no rotate input
	/// is held.
	/// </summary>
	public void StartCommandRotate()
	{
		var unit = selectedUnits[0];
		unit.ExitFromGroup();
		currentCommand = ECommand.Rotate;
		OnSelectionChanged += OnSelectionChangedRotate;
		UpdateRotate();
	}

	/// <summary>
	/// Flat unit vector from the unit's centre to the cursor's terrain point; it falls back to the
	/// unit's own facing when nothing is hit or the cursor sits on the centre.
	/// </summary>
	private Vector3 DirectionRotate
	{
		get
		{
			GOAP.UnitModel unit = selectedUnits[0];
			if (terrainMouseHit.IsHit())
			{
				Vector3 direction = terrainMouseHit.point - Extensions.ConvertPos(unit.rect.center);
				direction.y = 0f;
				if (direction.sqrMagnitude > Mathf.Epsilon)
				{
					return direction.normalized;
				}
			}

			Vector3 direction2 = unit.Direction;
			direction2.y = 0f;
			return direction2.normalized;
		}
	}

	/// <summary>
	/// Continues while the rotate key, middle button or left button is held and previews a
	/// line-formation rectangle; once all are released it finishes and applies the rotation.
	/// </summary>
	private void UpdateRotate()
	{
		bool shiftIsDown = Input.GetKey(UserControlsController.currentConfig.rotate);
		bool ctrlIsDown = Input.GetMouseButton(2);
		bool lmbIsDown = Input.GetMouseButton(0);
		if (!ctrlIsDown && !shiftIsDown && !lmbIsDown)
		{
			FinishCommandRotate();
			ExecuteCommandRotate();
			return;
		}

		GOAP.UnitModel unit = selectedUnits[0];

		UnitRectRenderer renderer = UnitRectRenderer.instance;
		renderer.Clear();
		renderer.AddDirectionalRectangle(unit.rect.center, Extensions.ConvertPos(DirectionRotate),
			unit.CalcSize(EFormation.Line));
		renderer.Apply();
	}

	/// <summary>
	/// Deployment sets transform, rotation, direction, dots and HUD directly; in battle the planner
	/// turns the unit.
	/// </summary>
	private void ExecuteCommandRotate()
	{
		GOAP.UnitModel unit = selectedUnits[0];

		if (BattleUIController.instance.pages.general.Mode == UI.Battle.General.RootController.EMode.Deployment)
		{
			unit.transform.rotation = Quaternion.LookRotation(DirectionRotate, Vector3.up);
			unit.rotation = unit.transform.eulerAngles.y;
			unit.Direction = unit.transform.forward;
			unit.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
			unit.InitHudPosition();
		}
		else
		{
			GOAP.Planner.instance.Rotate(unit, DirectionRotate);
		}
	}

	private void OnSelectionChangedRotate(List<GOAP.UnitModel> units)
	{
		FinishCommandRotate();
	}

	private void FinishCommandRotate()
	{
		currentCommand = ECommand.None;
		OnSelectionChanged -= OnSelectionChangedRotate;
		UnitRectRenderer.instance.Hide();
	}

	#endregion

	#region MoveMap

	private void StartCommandMoveMap()
	{
		currentCommand = ECommand.MoveMap;
	}

	/// <summary>
	/// Moves the camera by the offset between the ground under last frame's mouse and the ground
	/// under this frame's mouse, with y zeroed, so the ground follows the cursor. Example: last
	/// frame hits (10,0,5) and now hits (12,0,5), so the camera shifts by (-2,0,0).
	/// </summary>
	private void OnMouseMoveMoveMap()
	{
		RaycastHit terrainHit;
		if (terrainMouseHit.IsHit() && RaycastUtil.ScreenPointToTerrain(lastFrameMousePos, out terrainHit))
		{
			CameraController.instance.Position =
				RuntimeVars.cameraPos + (terrainHit.point - terrainMouseHit.point).SnapYToZero();
		}
	}

	private void OnMiddleMouseUpMoveMap()
	{
		FinishCommandMoveMap();
	}

	private void FinishCommandMoveMap()
	{
		currentCommand = ECommand.None;
	}

	#endregion

	#region Point Move
	/// <summary>
	/// Validates the right-click point: inside the field, snapped to the navmesh within
	/// TOUCH_ACCURACY, then inside the field again. Any failure returns false and leaves the
	/// command at None.
	/// </summary>
	private bool CheckCommandPointMove()
	{
		if (!TerrainController.instance.InGameFieldBounds(lastWorldRightDown))
		{
			return false;
		}

		targetPointMove = lastWorldRightDown;
		targetPointMove.y = 0f;
		NavMeshHit navMeshHit;
		if (!NavMesh.SamplePosition(targetPointMove, out navMeshHit, TOUCH_ACCURACY, NavMeshArea.UnitAreaMask))
		{
			return false;
		}

		targetPointMove = navMeshHit.position;
		if (!TerrainController.instance.InGameFieldBounds(targetPointMove))
		{
			return false;
		}

		StartCommandPointMove();
		return true;
	}

	/// <summary>
	/// Faces the layout along the normalized sum of unit-to-target directions, or the first unit's
	/// facing when they cancel out. Example: units at (0,0) and (10,0), target (5,10): vectors
	/// (±0.45, 0.89) sum to (0, 1.79), so the layout faces +z. The long-press timer is armed only
	/// for a single unit outside an AI division.
	/// </summary>
	private void StartCommandPointMove()
	{
		Vector3 directionAccumulator = Vector3.zero;
		int selectedUnitsCount = selectedUnits.Count;
		for (int i = 0; i < selectedUnitsCount; i++)
		{
			directionAccumulator += (targetPointMove - selectedUnits[i].position.SnapYToZero()).normalized;
		}

		directionAccumulator.y = 0f;
		if (directionAccumulator.sqrMagnitude <= Mathf.Epsilon)
		{
			directionAccumulator = selectedUnits[0].Direction;
		}
		else
		{
			directionAccumulator.Normalize();
		}

		matrixPointMove.SetTRS(targetPointMove, Quaternion.LookRotation(directionAccumulator), Vector3.one);
		UpdateFormationPointMove();
		if (selectedUnits.Count == 1 && !IsAIDivisionSelected()) {
			timeoutLongClick = UnityTimer.Timer.SetTimeout(OnTimeoutLongRightClick, UserControlsController.currentConfig.leftMouseLongPressDelay);
		}
		OnSelectionChanged += OnSelectionChangedPointMove;

		currentCommand = ECommand.PointMove;
	}

	/// <summary>
	/// A long right press switches to PointMoveAndRotate around the same press point.
	/// </summary>
	private void OnTimeoutLongRightClick() {
		timeoutLongClick = -1;
		FinishCommandPointMove();
		StartCommandPointMoveAndRotate();
	}

	/// <summary>
	/// A selection change redraws the preview, or ends the command when nothing is left selected.
	/// </summary>
	private void OnSelectionChangedPointMove(List<GOAP.UnitModel> units)
	{
		if (units.Count > 0)
		{
			UpdateFormationPointMove();
		}
		else
		{
			FinishCommandPointMove();
		}
	}

	/// <summary>
	/// Pentagon preview of the default formation. It is skipped when an AI division with attacker
	/// settings is selected, because that command places an objective instead.
	/// </summary>
	private void UpdateFormationPointMove() {
		if (!IsAIDivisionSelected() || selectedUnits[0].aiData.commander.Settings != Config.gameSettings.ai.playerAttacker) 
		{
			UnitRectRenderer renderer = UnitRectRenderer.instance;
			renderer.Clear();
			Formation.Default.Init(selectedUnits, matrixPointMove, NavMeshArea.UnitAreaMask,
				renderer.addDirectionalPentagon);
			renderer.Apply();
		}
	}

	/// <summary>
	/// Removes AI orders from each selected unit: the attack objective is taken from its commander
	/// and destroyed, and the defense line is hidden and cleared. Units without aiData are logged
	/// and skipped.
	/// </summary>
	public void CleanupPlayerAICommands()
	{
		for (int i = 0; i < selectedUnits.Count; i++)
		{
			GOAP.UnitModel unit = selectedUnits[i];
			if (unit.aiData == null)
			{
				Debug.LogError("Cleanup for not ai controlled unit " + unit);
				continue;
			}
			if (unit.aiData.attackObjective != null)
			{
				unit.aiData.commander.RemoveObjective(unit.aiData.attackObjective.ObjectivePoint);
				unit.aiData.attackObjective.Destroy();
				unit.aiData.attackObjective = null;
			}

			if (unit.aiData.defenseFrontline != null)
			{
				unit.aiData.defenseFrontline.HideLine();
				unit.aiData.defenseFrontline = null;
				unit.flags[(int) EUnitState.ReturningToPlaceholder] = false;
			}
		}
	}

	/// <summary>
	/// On release, an AI attacker division replaces its attack objective with a new division attack
	/// point at the target and frees its placeholders. Any other selection gets one move order per
	/// formation slot through CallPointMove.
	/// </summary>
	private void OnRightMouseUpPointMove()
	{
		FinishCommandPointMove();

		if (IsAIDivisionSelected() && selectedUnits[0].aiData.commander.Settings == Config.gameSettings.ai.playerAttacker)
		{
			GOAP.AI.UnitAIData aiData = selectedUnits[0].aiData;
			GOAP.AI.Commander commander = aiData.commander;
			if (aiData.attackObjective != null)
			{
				aiData.commander.RemoveObjective(aiData.attackObjective.ObjectivePoint);
				aiData.attackObjective.Destroy();
				aiData.attackObjective = null;
			}
			if (aiData.defenseFrontline != null)
			{
				aiData.defenseFrontline.HideLine();
			}

			GOAP.DivisionAttackPoint attackObjective = new GOAP.DivisionAttackPoint(targetPointMove, selectedUnits[0].Division.DivisionName);
			MapPoint.ObjectivesManager.instance.AddObjectivePoint(attackObjective.ObjectivePoint);
			commander.AddObjective(attackObjective.ObjectivePoint);
			for (int i = 0; i < selectedUnits.Count; i++)
			{
				selectedUnits[i].ReleasePlaceholder();
				selectedUnits[i].flags[(int) EUnitState.ReturningToPlaceholder] = false;
				selectedUnits[i].aiData.attackObjective = attackObjective;
				selectedUnits[i].aiData.defenseFrontline = null;
			}
		}
		else {
			Formation.Default.Init(selectedUnits, matrixPointMove, NavMeshArea.UnitAreaMask,
				CallPointMove);
		}
	}

	private void CallPointMove(IUnitDataProvider data, Vector2 position, Vector2 direction)
	{
		GOAP.UnitModel unit = (GOAP.UnitModel) data;

		MoveUnitWithFire(unit, position, direction.ConvertPos(), true, unit.OnMoveCompleted);
	}

	/// <summary>
	/// A multi-unit player selection, or an AI division with defender settings, turns into a
	/// formation line once the cursor is more than the square root of 10 (about 3.16) map units
	/// from the target; the map y axis is world z.
	/// </summary>
	private void OnTerrainMouseMovePointMove() {
		if ((!IsAIDivisionSelected() && selectedUnits.Count > 1) || IsAIDivisionSelected() && selectedUnits[0].aiData.commander.Settings == Config.gameSettings.ai.playerDefender)
		{
			RaycastHit raycastHit;
			if (RaycastUtil.MouseToTerrain(out raycastHit)) {
				startPointFormationLine = Extensions.ConvertPos(targetPointMove);
				float diffX = startPointFormationLine.x - raycastHit.point.x;
				float diffY = startPointFormationLine.y - raycastHit.point.z;
				if (diffX * diffX + diffY * diffY > 10f) 
				{
					lastDirections.Clear();
					lastPosition.Clear();
					FinishCommandPointMove();
					StartCommandFormationLineMove();
				}
			}
		}
	}

	/// <summary>
	/// Cancels a pending long press, then unsubscribes and hides the preview.
	/// </summary>
	private void FinishCommandPointMove() {
		if (timeoutLongClick >= 0) {
			UnityTimer.Timer.RemoveTimeout(timeoutLongClick);
			timeoutLongClick = -1;
		}
		OnSelectionChanged -= OnSelectionChangedPointMove;
		UnitRectRenderer.instance.Hide();
		currentCommand = ECommand.None;
	}
	#endregion

	#region Point Move and Rotate

	void StartCommandPointMoveAndRotate() {
		currentCommand = ECommand.PointMoveAndRotate;
		// Orients the layout at the right-press point toward the current direction and starts
		// previewing.
		matrixPointMoveAndRotate.SetTRS(lastWorldRightDown, Quaternion.LookRotation(DirectionPointMoveAndRotate, Vector3.up), Vector3.one);
		UpdateFormationPointMoveAndRotate();
		OnSelectionChanged += OnSelectionChangedPointMoveAndRotate;
	}
	
	/// <summary>
	/// Direction from the press point to the cursor; falling back to the summed unit-to-anchor
	/// directions, then the summed unit facings, then the first unit's facing. Vectors are left
	/// unnormalized, since only direction matters to Quaternion.LookRotation.
	/// </summary>
	private Vector3 DirectionPointMoveAndRotate
	{
		get
		{
			if (terrainMouseHit.IsHit())
			{ 
				Vector3 terrainDirection = terrainMouseHit.point - lastWorldRightDown;
				terrainDirection.y = 0f;
				if (terrainDirection.sqrMagnitude > Mathf.Epsilon)
				{
					return terrainDirection;
				}
			}

			Vector3 groupVector = Vector3.zero;
			int count = selectedUnits.Count;
			for (int i = count - 1; i >= 0; --i) {
				groupVector += (lastWorldRightDown - selectedUnits[i].Position).SnapYToZero().normalized;
			}
			groupVector.y = 0f;
			if (groupVector.sqrMagnitude > Mathf.Epsilon)
			{
				return groupVector;
			}

			Vector3 forwardDirection = Vector3.zero;
			for (int i = count - 1; i >= 0; --i) {
				forwardDirection += selectedUnits[i].Direction;
			}
			forwardDirection.y = 0f;
			if (forwardDirection.sqrMagnitude > Mathf.Epsilon)
			{
				return forwardDirection;
			}
			
			Vector3 direction = selectedUnits[0].Direction;
			direction.y = 0f;
			return direction;
		}
	}

	void OnSelectionChangedPointMoveAndRotate(List<GOAP.UnitModel> units) {
		FinishCommandPointMoveAndRotate();
	}

	void OnTerrainMouseMovePointMoveAndRotate()
	{
		matrixPointMoveAndRotate.SetTRS(lastWorldRightDown, Quaternion.LookRotation(DirectionPointMoveAndRotate, Vector3.up), Vector3.one);
		UpdateFormationPointMoveAndRotate();
	}
	
	/// <summary>
	/// Ends the preview first, then gives every unit its slot in the rotated layout.
	/// </summary>
	void OnRightMouseUpPointMoveAndRotate() {
		FinishCommandPointMoveAndRotate();
		Formation.Default.Init(selectedUnits, matrixPointMoveAndRotate, NavMeshArea.UnitAreaMask, CallPointMoveAndRotate);
	}
	
	private void CallPointMoveAndRotate(IUnitDataProvider data, Vector2 position, Vector2 direction)
	{
		GOAP.UnitModel unit = (GOAP.UnitModel) data;
		MoveUnitWithFire(unit, position, direction.ConvertPos(), true, unit.OnMoveCompleted);
	}
	
	private void UpdateFormationPointMoveAndRotate()
	{
		UnitRectRenderer renderer = UnitRectRenderer.instance;
		renderer.Clear();
		Formation.Default.Init(selectedUnits, matrixPointMoveAndRotate, NavMeshArea.UnitAreaMask,
			renderer.addDirectionalRectangle);
		renderer.Apply();
	}

	void FinishCommandPointMoveAndRotate() {
		OnSelectionChanged -= OnSelectionChangedPointMoveAndRotate;
		UnitRectRenderer.instance.Hide();
		currentCommand = ECommand.None;
	}

	#endregion

	#region SelectionRect

	/// <summary>
	/// Records the press in UI coordinates. With a clicked unit it toggles that unit's membership
	/// at once, and it listens for the stage mouse-up to finish.
	/// </summary>
	private void StartCommandSelectionRect(GOAP.UnitModel downUnit)
	{
		downPositionSelectionRect = UIMain.instance.mousePosition;
		isSelectionRectStarted = false;

		currentCommand = ECommand.SelectionRect;

		if (downUnit != null)
		{
			selectedUnitsTemp.Clear();
			selectedUnitsTemp.AddRange(selectedUnits);
			if (selectedUnitsTemp.Contains(downUnit.id))
			{
				selectedUnitsTemp.Remove(downUnit);
			}
			else
			{
				selectedUnitsTemp.Add(downUnit);
			}

			ApplySelectionArray();
		}

		UIMain.instance.stage.AddEventListener((int) MouseEventType.MOUSE_UP, OnLeftMouseUpSelectionRect);

		UpdateSelectionRect();
	}

	private void OnLeftMouseUpSelectionRect(UI.EventBase e)
	{
		FinishCommandSelectionRect();
	}

	/// <summary>
	/// Waits until the cursor is more than 10 pixels from the press, then draws the rectangle and
	/// reselects every frame. Once dragging, the selection is replaced by the own unlocked units
	/// inside, up to 15, including any unit toggled at the press.
	/// </summary>
	private void UpdateSelectionRect()
	{
		Vector2 mousePos = UIMain.instance.mousePosition;

		if (!isSelectionRectStarted)
		{
			if (Vector2.Distance(downPositionSelectionRect, mousePos) > 10f)
			{
				isSelectionRectStarted = true;
				if (rectangleSelectionRect == null)
				{
					UIAtlas atlas = UIAtlasManager.GetAtlas(GUIElement.eType.COMMON);
					rectangleSelectionRect = new UIText(atlas) {borders = true};
				}

				UIMain.instance.stage.AddChild(rectangleSelectionRect);
			}
			else
			{
				return;
			}
		}

		// Parse from position to size
		Vector2 pos, size;
		{
			// pos holds the minimum corner and size the maximum corner until the width and height
			// are computed below.
			if (mousePos.x > downPositionSelectionRect.x)
			{
				pos.x = downPositionSelectionRect.x;
				size.x = mousePos.x;
			}
			else
			{
				pos.x = mousePos.x;
				size.x = downPositionSelectionRect.x;
			}

			if (mousePos.y > downPositionSelectionRect.y)
			{
				pos.y = downPositionSelectionRect.y;
				size.y = mousePos.y;
			}
			else
			{
				pos.y = mousePos.y;
				size.y = downPositionSelectionRect.y;
			}
		}

		rectangleSelectionRect.position = pos;
		rectangleSelectionRect.SetWidth(size.x - pos.x);
		rectangleSelectionRect.SetHeight(size.y - pos.y);

		// UI y is flipped against the stage height to get screen coordinates. The four screen
		// corners project to a map quadrilateral, which perspective keeps from being a rectangle.
		Vector2 point1 = RaycastUtil.ScreenToMap(new Vector2(pos.x, UIMain.instance.stage.stageHeight - pos.y));
		Vector2 point2 = RaycastUtil.ScreenToMap(new Vector2(size.x, UIMain.instance.stage.stageHeight - pos.y));
		Vector2 point3 = RaycastUtil.ScreenToMap(new Vector2(size.x, UIMain.instance.stage.stageHeight - size.y));
		Vector2 point4 = RaycastUtil.ScreenToMap(new Vector2(pos.x, UIMain.instance.stage.stageHeight - size.y));

		// Axis-aligned bounds of that quadrilateral, used for a quick reject.
		float minX = Mathf.Min(point1.x, point4.x);
		float maxX = Mathf.Max(point2.x, point3.x);
		float minZ = Mathf.Min(point4.y, point3.y);
		float maxZ = Mathf.Max(point1.y, point2.y);

		GOAP.UnitModel[] units = GOAP.UnitManager.instance.units;
		int unitsCount = GOAP.UnitManager.instance.unitsCount;
		selectedUnitsTemp.Clear();
		for (int i = 0; i < unitsCount; i++)
		{
			GOAP.UnitModel unit = units[i];

			if (unit.side != RuntimeVars.playerSide || unit.Locked)
			{
				continue;
			}
			
			if (selectedUnitsTemp.Count >= 15) {
				break;
			}

			Vector2[] unitRectPoints = unit.rect.points;
			// Rejects a unit whose four rect corners all lie on one outside side of the bounds.
			if (minX > unitRectPoints[0].x && minX > unitRectPoints[1].x && minX > unitRectPoints[2].x &&
				minX > unitRectPoints[3].x ||
				maxX < unitRectPoints[0].x && maxX < unitRectPoints[1].x && maxX < unitRectPoints[2].x &&
				maxX < unitRectPoints[3].x ||
				minZ > unitRectPoints[0].y && minZ > unitRectPoints[1].y && minZ > unitRectPoints[2].y &&
				minZ > unitRectPoints[3].y ||
				maxZ < unitRectPoints[0].y && maxZ < unitRectPoints[1].y && maxZ < unitRectPoints[2].y &&
				maxZ < unitRectPoints[3].y)
			{
				continue;
			}

			// Precise test: a unit is taken when any alive dot lies in either triangle (1,2,4) or
			// (2,3,4) covering the quadrilateral.
			for (int j = unit.aliveDots - 1; j >= 0; j--)
			{
				Dot dot = unit.dots[j];
				if (IsPointInsideTriangle(point1, point2, point4, dot.pos) ||
					IsPointInsideTriangle(point2, point3, point4, dot.pos))
				{
					selectedUnitsTemp.Add(unit);
					break;
				}
			}
		}

		ApplySelectionArray();
	}

	/// <summary>
	/// Removes the listener, and removes the rectangle only if it was added.
	/// </summary>
	private void FinishCommandSelectionRect()
	{
		UIMain.instance.stage.RemoveEventListener((int) MouseEventType.MOUSE_UP, OnLeftMouseUpSelectionRect);
		if (isSelectionRectStarted)
		{
			UIMain.instance.stage.RemoveChild(rectangleSelectionRect);
		}

		currentCommand = ECommand.None;
	}

	#endregion

	#region FormationLineMove

	/// <summary>
	/// Creates a fresh line, of the AI type when a whole AI division is selected, starting at
	/// startPointFormationLine. It listens for stage mouse moves and lays out placeholders with a
	/// reset direction.
	/// </summary>
	private void StartCommandFormationLineMove()
	{
		UIMain.instance.stage.AddEventListener((int) MouseEventType.MOUSE_MOVE, OnMouseMoveFormationLineMove);
		formationLine = new GameInputFormationLine(IsAIDivisionSelected() ? Arrow.EType.SelectionLineAI : Arrow.EType.SelectionLine);
		formationLine.StartDrawingSelection(startPointFormationLine);

		currentCommand = ECommand.FormationLineMove;
		UpdateGroupFormation(selectedUnits);
		UpdateFormationLineMove(true);
	}

	/// <summary>
	/// Units not sharing one group all leave their groups. The first unit's group is then used, or
	/// a default GroupFormation is created. The group faces from the units' average position toward
	/// the midpoint of the cursor and the line start, and the highlight and offset lists are
	/// filled.
	/// </summary>
	private void UpdateGroupFormation(List<GOAP.UnitModel> units) {
		for (int i = 1; i < units.Count; i++)
		{
			if (units[0].groupFormation != units[i].groupFormation)
			{
				for (int j = 0; j < units.Count; j++) {
					units[j].ExitFromGroup();
				}
				break;
			}
		}
		if (units[0].groupFormation != null) {
			groupFormation = units[0].groupFormation;
		} else
		{
			groupFormation = GroupFormation.Create(Config.defaultFormationData.rows,
				Config.defaultFormationData.nextRowInterval, Config.defaultFormationData.nextUnitInterval,
				Config.defaultFormationData.emptyPlaceholderWidth,
				nameof(GameInputController), true);
		}
		Vector2 mousePosV2 = (RaycastUtil.GetPosFromMouse() + startPointFormationLine) * 0.5f;
		int count = units.Count;
		Vector2 unitPosition = Vector2.zero;
		for (int i = 0; i < count; i++)
		{
			unitPosition += units[i].PositionV2;
		}
		unitPosition /= count;
		Vector2 groupDirection = (mousePosV2 - unitPosition).normalized;
		groupFormation.UpdatePlaceholders(units, selectionHighlight, groupPlaceholders,
			startPointFormationLine, groupDirection);
	}
	
	/// <summary>
	/// Lays each placeholder along the drawn line. The row spans the leftmost and rightmost
	/// placeholder x, widened by half those units' widths. Example: x = -10, 0, 12 with widths 8,
	/// 6, 4 gives -14 to 14, row width 28, so the middle unit sits at 0.5 of the line.
	/// </summary>
	private void UpdateFormationLineMove(bool initDirection)
	{		
		UpdateGroupFormation(selectedUnits);
		int units = selectionHighlight.Count;
		float firstX = groupPlaceholders[0].x;
		float lastX = groupPlaceholders[0].x;
		float firstWidth = selectionHighlight[0].unit.CalcSize(EFormation.Line).x;
		float lastWidth = firstWidth;
		for (int i = 1; i < units; i++) {
			if (groupPlaceholders[i].x < firstX)
			{
				firstX = groupPlaceholders[i].x;
				firstWidth = selectionHighlight[i].unit.CalcSize(EFormation.Line).x;
			}
			if (groupPlaceholders[i].x > lastX) {
				lastX = Mathf.Max(lastX, groupPlaceholders[i].x);
				lastWidth = selectionHighlight[i].unit.CalcSize(EFormation.Line).x;
			}
		}
		firstX -= firstWidth * 0.5f;
		lastX += lastWidth * 0.5f;

		startPointFormationLine = formationLine.RootPoint;
		float rowWidth = lastX - firstX;

		if (initDirection)
		{
			formationLine.Direction = Vector2.zero;
		}
		// A zero direction, set on start, is seeded from the line's midpoint.
		if (formationLine.Direction.sqrMagnitude <= 0f && formationLine.Interpolate(0.5f, rowWidth, out _, out Vector2 initialDirection)) 
		{
			formationLine.Direction = initialDirection;
		}

		Vector3 centerPosition = Vector3.zero;
		float maxPlaceholderY = 0f;
		for (int i = 0; i < units; i++) {
			FormationPlaceholder placeholder = selectionHighlight[i];
			Vector2 unitSize = placeholder.unit.CalcSize(EFormation.Line);
			if (groupPlaceholders[i].y + unitSize.y > maxPlaceholderY) {
				maxPlaceholderY = groupPlaceholders[i].y + unitSize.y;
			}
			centerPosition += placeholder.unit.position;
		}
		centerPosition /= units;
			
		Vector2 toCenterFromPoint = formationLine.RootPoint - centerPosition.ConvertPos();
		Vector2 toCenter = toCenterFromPoint.normalized;
		// When the line direction points the same way as the vector from the group centre to the
		// line root, percentages are mirrored so units do not cross over.
		bool positionsInverted = Vector2.Dot(toCenter, formationLine.Direction) > 0f;
		for (int i = 0; i < units; i++) {
			FormationPlaceholder placeholder = selectionHighlight[i];
						
			float percent = (groupPlaceholders[i].x - firstX) / rowWidth;
			if (positionsInverted) {
				percent = 1f - percent;
			}
			if (units == 1) {
				percent = 0.5f;
			}
			if (formationLine.Interpolate(percent, rowWidth, out Vector2 point, out Vector2 direction))
			{
				direction = -direction;
				Vector3 direction3 = direction.ConvertPos();
				// Each unit sits back from the line point along the original line direction by
				// maxPlaceholderY minus its own y. Example: y 0 and max 5 places it 5 units back.
				Vector2 newPos = point + direction * (groupPlaceholders[i].y - maxPlaceholderY);

				if (i < lastDirections.Count)
				{
					// Smooths toward the target with factor deltaRealTime*10; at 60 fps about a
					// sixth of the gap closes per frame.
					placeholder.forward =
						Vector3.Lerp(lastDirections[i], direction3, RuntimeVars.deltaRealTime * 10f).normalized;
					placeholder.position =
						Vector2.Lerp(lastPosition[i], newPos, RuntimeVars.deltaRealTime * 10f);
					
					lastDirections[i] = placeholder.forward;
					lastPosition[i] = placeholder.position;
				}
				else
				{
					placeholder.forward = direction3;
					placeholder.position = newPos;
					
					lastDirections.Add(placeholder.forward);
					lastPosition.Add(placeholder.position);
				}
				placeholder.unit.placeholderPos = placeholder.position;
				selectionHighlight[i] = placeholder;
			}
			else if (i < lastDirections.Count)
			{
				placeholder.forward = lastDirections[i];
				placeholder.position = lastPosition[i];
				placeholder.unit.placeholderPos = placeholder.position;
				selectionHighlight[i] = placeholder;
			}
		}

		UnitRectRenderer.instance.RefreshMesh(selectionHighlight);
	}

	/// <summary>
	/// For a valid line, an AI defender division drops its attack objective and takes this line as
	/// each unit's defense frontline. A fresh line object replaces it so the assigned one is not
	/// reused. Any other selection moves to the smoothed placeholder poses. The line stays drawn
	/// whenever an AI division is selected.
	/// </summary>
	private void OnRightMouseUpFormationLineMove()
	{
		bool isAiCommand = IsAIDivisionSelected();
		if (formationLine.IsValid)
		{
			int selectionCount = selectionHighlight.Count;
			if (isAiCommand && selectedUnits[0].aiData.commander.Settings == Config.gameSettings.ai.playerDefender)
			{ // Set unit to hold line command.
				if (selectedUnits[0].aiData.attackObjective != null)
				{
					selectedUnits[0].aiData.commander.RemoveObjective(selectedUnits[0].aiData.attackObjective.ObjectivePoint);
					selectedUnits[0].aiData.attackObjective.Destroy();
				}
				formationLine.Placeholders.Clear();
				for (int i = 0; i < selectionCount; i++)
				{
					FormationPlaceholder placeholder = selectionHighlight[i];
					GOAP.UnitModel unit = placeholder.unit;
					unit.ReleasePlaceholder();
					unit.flags[(int) EUnitState.ReturningToPlaceholder] = false;
					unit.aiData.attackObjective = null;
					if (unit.aiData.defenseFrontline != null)
					{
						unit.aiData.defenseFrontline.HideLine();
					}
					unit.aiData.defenseFrontline = formationLine;
				}
				formationLine = new GameInputFormationLine(Arrow.EType.SelectionLine);
			}
			else
			{ // Command player brigade to move to position
				for (int i = 0; i < selectionCount; i++)
				{
					FormationPlaceholder placeholder = selectionHighlight[i];
					GOAP.UnitModel unit = placeholder.unit;
					MoveUnitWithFire(unit, selectionHighlight[i].position, selectionHighlight[i].forward, true, unit.OnMoveCompleted);
				}
			}
		}

		FinishCommandFormationLineMove(!isAiCommand);
	}

	/// <summary>
	/// The interpolated values are discarded here; the line redraw and re-layout follow.
	/// </summary>
	private void OnMouseMoveFormationLineMove(UI.EventBase e)
	{
		formationLine.Interpolate(0.5f, 1f, out Vector2 newRoot, out Vector2 newDirection);
		formationLine.UpdateDrawSelection();
		UpdateFormationLineMove(false);
	}

	private void FinishCommandFormationLineMove(bool hideLine)
	{
		UIMain.instance.stage.RemoveEventListener((int) MouseEventType.MOUSE_MOVE, OnMouseMoveFormationLineMove);
		if (hideLine)
		{
			formationLine.HideLine();
		}

		UnitRectRenderer.instance.Hide();

		currentCommand = ECommand.None;
	}

	#endregion

	#region PathMove

	/// <summary>
	/// Selects only the pressed unit and takes it out of its group. The command stays None if no
	/// terrain is hit, or if a unit that cannot cross the border is pressed across the field
	/// boundary from where it stands. The path starts at the unit's dot nearest the press.
	/// </summary>
	private void StartCommandPathMove(GOAP.UnitModel downUnit)
	{
		downUnit.ExitFromGroup();
		
		selectedUnitsTemp.Clear();
		selectedUnitsTemp.Add(downUnit);
		ApplySelectionArray();

		RaycastHit raycastHit;
		if (!RaycastUtil.MouseToTerrain(out raycastHit))
		{
			return;
		}

		if (!downUnit.State(EUnitState.CanCrossBorder) &&
		    TerrainController.instance.InGameFieldBounds(raycastHit.point) != downUnit.InBounds)
		{
			return;
		}

		Vector3 downPos = downUnit.GetClosestDot(raycastHit.point.ConvertPos()).pos.ConvertPos();
		TerrainController.instance.AdjustHeight(ref downPos, 0f);
		mouseOffsetPathMove = Input.mousePosition - RuntimeVars.sceneCamera.WorldToScreenPoint(downPos);

		if (!RaycastUtil.ScreenPointToTerrain(Input.mousePosition - mouseOffsetPathMove, out raycastHit))
		{
			return;
		}

		OnSelectionChanged += OnSelectionChangedPathMove;

		pointsPathMove.Clear();
		pointsPathMove.Add(raycastHit.point.ConvertPos());
		pathStartedPathMove = false;

		// Holding still long enough turns the press into a rotation.
		StartCommandLongClick();

		currentCommand = ECommand.PathMove;
	}

	private bool SamplePositionPathMove(ref Vector3 position)
	{
		position.y = 0f;
		NavMeshHit navMeshHit;
		if (!NavMesh.SamplePosition(position, out navMeshHit, TOUCH_ACCURACY, NavMeshArea.UnitAreaMask))
		{
			return false;
		}

		position = navMeshHit.position;

		return true;
	}

	private void OnSelectionChangedPathMove(List<GOAP.UnitModel> units)
	{
		FinishCommandPathMove();
	}

	/// <summary>
	/// Extends the drawn path. A missed ray, a failed navmesh sample, a failed path or an overlong
	/// detour ends it as if the button were released. Before the path starts, the cursor must move
	/// 40 map units; the long press is then cancelled and units with isViewEnabled false leave the
	/// selection.
	/// </summary>
	private void OnTerrainMouseMovePathMove()
	{
		RaycastHit raycastHit;
		if (!RaycastUtil.ScreenPointToTerrain(Input.mousePosition - mouseOffsetPathMove, out raycastHit))
		{
			OnLeftMouseUpPathMove();
			return;
		}

		if (!pathStartedPathMove)
		{
			if (Vector2.Distance(Extensions.ConvertPos(raycastHit.point), pointsPathMove[0]) < 40f)
			{
				return;
			}

			FinishCommandLongClick();

			int selectedCount = selectedUnits.Count;
			selectedUnitsTemp.Clear();
			for (int i = 0; i < selectedCount; i++)
			{
				GOAP.UnitModel unit = selectedUnits[i];
				if (!unit.isViewEnabled)
				{
					continue;
				}

				selectedUnitsTemp.Add(unit);
			}
			if (selectedUnitsTemp.Count != selectedUnits.Count)
			{
				ApplySelectionArray();
				selectedCount = selectedUnits.Count;
				if (selectedCount == 0) {
					return;
				}
			}
		}

		Vector3 newPoint = raycastHit.point;
		newPoint.y = 0f;
		// The point is clipped 5 units inside the world bounds, then snapped to the navmesh.
		TerrainController.instance.ClipWithWorldBounds(ref newPoint, 5f);

		if (!SamplePositionPathMove(ref newPoint))
		{
			OnLeftMouseUpPathMove();
			return;
		}

		Vector2 endPoint = newPoint.ConvertPos();

		NavMeshHit navHit;
		// When Raycast from the last point reports false, the end is added along a straight line.
		// Trailing points are first dropped while the turn exceeds 30 degrees and Raycast from the
		// point before also reports false. Example: (0,0),(10,0) then end (10,10) turns 90
		// degrees, so (10,0) is removed and the path runs (0,0) to (10,10).
		if (!TerrainController.instance.Raycast(pointsPathMove[pointsPathMove.Count - 1].ConvertPos(),
			newPoint, out navHit, NavMeshArea.UnitAreaMask))
		{
			while (pointsPathMove.Count > 1 &&
			       Vector2.Angle(pointsPathMove[pointsPathMove.Count - 1] - pointsPathMove[pointsPathMove.Count - 2],
				       endPoint - pointsPathMove[pointsPathMove.Count - 1]) > MinAngleForControlPoint &&
			       !TerrainController.instance.Raycast(pointsPathMove[pointsPathMove.Count - 2].ConvertPos(),
				       newPoint, out navHit, NavMeshArea.UnitAreaMask))
			{
				pointsPathMove.RemoveAt(pointsPathMove.Count - 1);
			}

			UnitUtil.AddLinePathMove(endPoint, pointsPathMove);
		}
		else
		{
			// Otherwise the navmesh path is used. It is abandoned when it is more than 100 units
			// longer than the straight distance; example: straight 50 and path 160 ends the drag.
			NavMeshPath newNavPath = new NavMeshPath();
			if (!NavMesh.CalculatePath(pointsPathMove[pointsPathMove.Count - 1].ConvertPos(),
				newPoint, NavMeshArea.UnitAreaMask, newNavPath))
			{
				OnLeftMouseUpPathMove();

				return;
			}

			Vector3[] corners = new Vector3[250];
			int cornerCount = newNavPath.GetCornersNonAlloc(corners);
			if (corners.Distance(cornerCount) >
			    Vector2.Distance(pointsPathMove[pointsPathMove.Count - 1], endPoint) + 100f)
			{
				OnLeftMouseUpPathMove();
				return;
			}

			// Drops trailing points while the first corner turns more than 30 degrees and a path
			// from the earlier point can still be found.
			while (pointsPathMove.Count > 1 && Vector2.Angle(
				       pointsPathMove[pointsPathMove.Count - 1] - pointsPathMove[pointsPathMove.Count - 2],
				       corners[1].ConvertPos() - corners[0].ConvertPos()) > MinAngleForControlPoint)
			{
				if (!NavMesh.CalculatePath(pointsPathMove[pointsPathMove.Count - 2].ConvertPos(),
					newPoint, NavMeshArea.UnitAreaMask, newNavPath))
				{
					break;
				}

				pointsPathMove.RemoveAt(pointsPathMove.Count - 1);
				cornerCount = newNavPath.GetCornersNonAlloc(corners);
			}

			for (int i = 1; i < cornerCount; i++)
			{
				UnitUtil.AddLinePathMove(corners[i].ConvertPos(), pointsPathMove);
			}
		}

		// The first accepted extension freezes the unit; later ones redraw its arrow.
		if (pathStartedPathMove)
		{
			selectedUnits[0].SetArrowData(pointsPathMove, Vector2.zero, false, false, false);
		}
		else
		{
			GOAP.UnitModel downUnit = selectedUnits[0];

			GOAP.Planner.instance.Freeze(downUnit);
			pathStartedPathMove = true;
		}
	}

	private void FinishCommandPathMove()
	{
		FinishCommandLongClick();
		OnSelectionChanged -= OnSelectionChangedPathMove;
		pathStartedPathMove = false;

		currentCommand = ECommand.None;
	}

	/// <summary>
	/// On release, trailing zero-length segments are trimmed. Two or more points send the unit
	/// along the path facing along its last segment and record it with PointMoveCreate; otherwise
	/// the unit idles. A press that never became a path only fades the arrow.
	/// </summary>
	private void OnLeftMouseUpPathMove()
	{
		GOAP.UnitModel downUnit = selectedUnits[0];
		if (pathStartedPathMove)
		{
			while (pointsPathMove.Count > 1)
			{
				Vector2 segment = pointsPathMove[pointsPathMove.Count - 1] -
				                  pointsPathMove[pointsPathMove.Count - 2];
				if (segment.sqrMagnitude >= Mathf.Epsilon)
				{
					break;
				}

				pointsPathMove.RemoveAt(pointsPathMove.Count - 1);
			}

			int pointsCount = pointsPathMove.Count;
			if (pointsCount > 1)
			{
				Vector3 direction =
					(pointsPathMove[pointsCount - 1] - pointsPathMove[pointsCount - 2]).normalized.ConvertPos();
				List<Vector2> pointList = new List<Vector2>(pointsCount);
				pointList.AddRange(pointsPathMove);
				GOAP.Target.Path path = GOAP.Target.Path.Create(pointList, direction);
				GOAP.Planner.instance.MovePlayerToTargetWithFire(downUnit, path, downUnit.OnMoveCompleted,
					GOAP.Precondition.UnitsCollisionWithFire.Create(downUnit), 0f);

				BattleController.instance.Actions.PointMoveCreate(downUnit, pointsPathMove[pointsCount - 1], direction);

				downUnit.SetArrowData(pointsPathMove, Vector2.zero, true, false, false);
			}
			else
			{
				downUnit.Idle();
                downUnit.FadeoutArrow();
            }
		}
		else
		{
            downUnit.FadeoutArrow();
        }

		FinishCommandPathMove();
	}

	#endregion

	#region DragUnit

	/// <summary>
	/// Deployment drag of one unit: it is selected alone and the grab offset is kept so it moves
	/// relative to the press.
	/// </summary>
	private void StartCommandDragUnit(GOAP.UnitModel downUnit)
	{
		downUnit.ExitFromGroup();
		selectedUnitsTemp.Clear();
		selectedUnitsTemp.Add(downUnit);
		ApplySelectionArray();

		RaycastHit raycastHit;
		if (!RaycastUtil.MouseToTerrain(out raycastHit))
		{
			return;
		}

		mouseOffsetDragUnit = downUnit.PositionV2 - Extensions.ConvertPos(raycastHit.point);
		isActiveDragUnit = false;
		OnSelectionChanged += OnSelectionChangedDragUnit;
		StartCommandLongClick();

		currentCommand = ECommand.DragUnit;
	}

	/// <summary>
	/// Ends when the left button is released. The target, cursor plus offset, is clamped into the
	/// spawn area, snapped to the navmesh and must stay inside. The unit moves only after the
	/// target is 15 units away, which also cancels the long press.
	/// </summary>
	private void UpdateDragUnit()
	{
		if (!Input.GetMouseButton(0))
		{
			FinishCommandDragUnit();
			return;
		}

		RaycastHit terrainHit;
		if (!RaycastUtil.MouseToTerrain(out terrainHit))
		{
			return;
		}

		Vector3 worldPos = terrainHit.point + mouseOffsetDragUnit.ConvertPos();

		ManualSpawnArea area = BattleUIController.instance.pages.general.deployment.SelectedArea.Area;
		if (!area.transform.Contains(worldPos))
		{
			worldPos = area.transform.ClosestPoint(worldPos);
		}

		worldPos.y = 0f;
		NavMeshHit navHit;
		if (!NavMesh.SamplePosition(worldPos, out navHit, TOUCH_ACCURACY, NavMeshArea.UnitAreaMask))
		{
			return;
		}

		worldPos = navHit.position;
		if (!area.transform.Contains(worldPos))
		{
			return;
		}

		GOAP.UnitModel unitModel = selectedUnits[0];

		if (!isActiveDragUnit && unitModel.Distance(worldPos) >= 15f)
		{
			isActiveDragUnit = true;
			FinishCommandLongClick();
		}

		if (isActiveDragUnit)
		{
			unitModel.Position = worldPos;
			unitModel.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
			unitModel.InitHudPosition();
		}
	}

	private void OnSelectionChangedDragUnit(List<GOAP.UnitModel> units)
	{
		FinishCommandDragUnit();
	}

	private void FinishCommandDragUnit()
	{
		FinishCommandLongClick();
		OnSelectionChanged -= OnSelectionChangedDragUnit;

		currentCommand = ECommand.None;
	}

	#endregion

	#region LongClick

	private void StartCommandLongClick() 
	{
		timeoutLongClick = UnityTimer.Timer.SetTimeout(OnTimeoutLongClick,
			UserControlsController.currentConfig.leftMouseLongPressDelay);
	}

	/// <summary>
	/// Long press: shows line of sight unless it is always shown, clears the arrow, aborts the
	/// current command and starts rotating the first selected unit.
	/// </summary>
	private void OnTimeoutLongClick()
	{
		timeoutLongClick = -1;
		if (!SavedConfigManager.currentOptions.alwaysLos)
		{
			GOAP.UnitManager.instance.HighlightUnitLos(selectedUnits[0]);
		}
		selectedUnits[0].CleanupArrow();
		AbortCurrentCommand();
		StartCommandRotate();
	}

	private void FinishCommandLongClick() 
	{
		if (timeoutLongClick >= 0) 
		{
			UnityTimer.Timer.RemoveTimeout(timeoutLongClick);
			timeoutLongClick = -1;
		}
	}
	#endregion

	#region Shared

	/// <summary>
	/// Whether a unit counts as running for a path of totalDist. Artillery runs when limbered, or
	/// when AI-controlled and the distance beyond moveDistToAttack exceeds limberingSwitchDistance.
	/// Others run automatically when able and totalDist exceeds both thresholds, else keep their
	/// mode. Example: thresholds 50 and 40 with distance 60 runs; at 45 the current mode decides.
	/// </summary>
	private bool IsRunning(GOAP.UnitModel unit, float totalDist) {
		bool isRunning = false;
		if (unit.kind == EUnitKind.Artillery)
		{
			if (unit.flags[(int) EUnitState.Limbered])
			{
				isRunning = true;
			}
			else if (unit.IsUnderAIControl && totalDist - unit.moveDistToAttack > MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.limberingSwitchDistance)
			{
				isRunning = true;
			}
		}
		else
		{
			if (unit.abilProps.run && unit.entProps.runDistanceThreshold > 0f &&
				totalDist > unit.entProps.runDistanceThreshold &&
				totalDist > unit.entProps.runStateRestoreThreshold)
			{
				isRunning = true;
			}
			else
			{
				isRunning = unit.movementMode == EMovementMode.Run;
			}
		}
		return isRunning;
	}

	/// <summary>
	/// Sends a unit along a navmesh path to targetPos and draws its arrow. Artillery, generals,
	/// supply and cavalry are capped at the slowest other selected unit's speed, raised by the run
	/// modifier when that unit would run. Example: running infantry 2 × 1.5 = 3 and walking
	/// infantry 2.5 give a cap of 2.5; with no other unit it stays 0.
	/// </summary>
	public void MoveUnitWithFire(GOAP.UnitModel unit, Vector2 targetPos, Vector3 direction, bool restoreOnLoad, GOAP.Action.OnActionCompleteDelegate d)
	{
		TerrainController.instance.ClipWithWorldBounds(ref targetPos);
		GOAP.Target.NavMeshPath navMeshPath =
			GOAP.Target.NavMeshPath.Create(unit, targetPos.ConvertPos(), direction);
		navMeshPath.GetPointsNonAlloc(pointsPathMove);

		float limitSpeed = 0f;
		if (unit.kind == EUnitKind.Artillery || unit.kind == EUnitKind.General || unit.kind == EUnitKind.Supply || unit.kind == EUnitKind.Cavalry)
		{
			for (int i = selectedUnits.Count, j = 0; j < i; j++)
			{
				GOAP.UnitModel other = selectedUnits[j];
				if (other.id == unit.id) {
					continue;
				}
				float speed = other.BaseSpeed;
				if (IsRunning(other, navMeshPath.StartDistance)) {
					speed *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.runSpeedModifier;
				}
				if (limitSpeed <= 0f || limitSpeed > speed) {
					limitSpeed = speed;
				}
			}
		}
		
		// Appended so maxGroupSpeed is reset to 0 when the move ends.
		d += OnMoveCompleted;

		GOAP.Planner.instance.MovePlayerToTargetWithFire(unit,
			navMeshPath,
			d, GOAP.Precondition.UnitsCollisionWithFire.Create(unit), limitSpeed);
		if (restoreOnLoad)
		{
			BattleController.instance.Actions.PointMoveCreate(unit, targetPos, direction);
		}

		unit.SetArrowData(pointsPathMove, Vector2.zero, true, false, true);
	}
	
	private static void OnMoveCompleted(GOAP.UnitModel unit, bool isCanceled)
	{
		unit.maxGroupSpeed = 0f;
	}

	/// <summary>
	/// True only when the first unit has AI data, all selected units share its division and their
	/// count equals the division's valid unlocked units, so the whole living division is selected.
	/// Example: 4 valid and 1 locked; selecting all 4 is true, selecting 3 is false.
	/// </summary>
	private bool IsAIDivisionSelected() {
		int selectedCount = selectedUnits.Count;
		if (selectedCount == 0)
		{
			return false;
		}
		bool sameTeam = true;
		if (selectedUnits[0].aiData == null) { //Player units don't have AI data.
			return false;
		}
		var division = selectedUnits[0].Division;
		for (int i = 1; i < selectedCount; i++)
		{
			sameTeam &= division == selectedUnits[i].Division;
		}
		if (sameTeam)
		{
			GOAP.UnitModel[] unitModels = GOAP.UnitManager.instance.units;
			int unitsCount = GOAP.UnitManager.instance.unitsCount;
			int divisionCountAlive = 0;
			for (int i = 0; i < unitsCount; i++)
			{
				if (unitModels[i].Division == division && unitModels[i].IsValid && !unitModels[i].Locked)
				{
					divisionCountAlive++;
				}
			}

			if (divisionCountAlive == selectedCount)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Picks the candidate within touchSelectRadius whose alive dot is nearest the touch point,
	/// reading the candidates up to the first null entry. A final candidate reached before any
	/// earlier candidate scored is returned without checking dots. With onlyAllowed, units failing
	/// AllowedToSelect are skipped.
	/// </summary>
	private GOAP.UnitModel GetUnitAtMouse(bool onlyAllowed)
	{
		RaycastHit terrainHit;
		if (!RaycastUtil.MouseToTerrain(out terrainHit))
		{
			return null;
		}

		Vector2 touchPos;
		{
			Vector3 tmp = terrainHit.point;
			touchPos = new Vector2(tmp.x, terrainHit.point.z);
		}

		var nearestUnits = GOAP.UnitManager.instance.UnitsInRadius(touchPos,
			MonoBehaviourSingleton<PlayerPreferences>.instance.touchSelectRadius);
		GOAP.UnitModel nearestUnit = null;
		float minDistance = Single.MaxValue;
		for (int k = 0; nearestUnits[k] != null; k++)
		{
			var unit = nearestUnits[k];
			if (onlyAllowed && !AllowedToSelect(unit))
			{
				continue;
			}
			if (nearestUnit == null && nearestUnits[k + 1] == null) {
				return unit;
			}
			for (int alive = unit.aliveDots, i = 0; i < alive; i++)
			{
				float dist = Vector2.Distance(touchPos, unit.dots[i].pos);
				if (dist < minDistance)
				{
					minDistance = dist;
					nearestUnit = unit;
				}
			}
		}
		return nearestUnit;
	}
	/// <summary>
	/// Enemy units can be picked only in Battle mode, only while something is selected, only when
	/// flagged VisibleToEnemy, and never when flagged Shutter. Friendly units can be picked
	/// unless locked.
	/// </summary>
	private bool AllowedToSelect(GOAP.UnitModel unit) {
		if (unit.side != RuntimeVars.playerSide)
		{
			if (BattleUIController.instance.pages.general.Mode !=
			    UI.Battle.General.RootController.EMode.Battle)
			{
				return false;
			}
			if (selectedUnits.Count == 0 || !unit.flags[(int) EUnitState.VisibleToEnemy]) {
				return false;
			}
			return !unit.flags[(int) EUnitState.Shutter];
		}
		return !unit.Locked;
	}
	/// <summary>
	/// Edge-sign test: a triangle with repeated vertices never contains the point, and points on an
	/// edge count as inside. Example: triangle (0,0),(1,0),(0,1) and point (0.25,0.25) give 0.25,
	/// 0.5 and 0.25, all non-negative, so the point is inside.
	/// </summary>
	private static bool IsPointInsideTriangle(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 point)
	{
		if ((((p1 == p2) || (p1 == p3))) || (p2 == p3))
		{
			return false;
		}

		bool b1, b2, b3;

		b1 = ((point.x - p1.x) * (p1.y - p2.y) - (point.y - p1.y) * (p1.x - p2.x)) >= 0.0f;
		b2 = ((point.x - p2.x) * (p2.y - p3.y) - (point.y - p2.y) * (p2.x - p3.x)) >= 0.0f;
		b3 = ((point.x - p3.x) * (p3.y - p1.y) - (point.y - p3.y) * (p3.x - p1.x)) >= 0.0f;

		return ((b1 == b2) && (b2 == b3));
	}

	#endregion
}
