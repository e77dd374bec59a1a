/*
 * Models one battlefield unit: its stats, position, state flags, soldier dots, per-unit modifiers,
 * neighbour queries and the GOAP actions it hands to the planner. The constructor copies init
 * data, and Init(Transform) must follow it to attach the transform, view, modifiers, regiments and
 * HUD. Each frame StartFrame swaps the frame buffers, DoDamage and DoCollateralDamage add damage
 * into currentFrameData capped at current hp, and ApplyFrame turns that total into HP loss.
 * UpdateModifiersThreadSafe and UpdateModifiers then recompute ranges, melee, efficiency and
 * cover, and CheckGlobalActions decides shutter, surrender, retreat and fallback. Every *InArea
 * query writes into one shared static pool ended by null, so each query's result is overwritten by
 * the next one.
 */
using GOAP.Action;
using GOAP.AI;
using GOAP.Condition;
using GOAP.Modifier;
using GOAP.Precondition;
using GOAP.Target;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
    /// <summary>
    /// Abstract base for every unit kind. Subclasses supply saving, init-data creation, surrender
    /// eligibility, command values and the unit type, and may override the virtual action builders,
    /// damage handling and HUD hooks. Most state is held in public fields, and the modifier,
    /// planner and view classes read and write them directly.
    /// </summary>
    public abstract class UnitModel : IObjectAI, IUnitDataProvider
    {
        /// <summary>
        /// Copies the init data into fields and does nothing else. transform, view, the modifiers
        /// and the dots stay unset until Init(Transform) runs, so no member that touches them may
        /// be called before then. Both dirty flags start true so the first collider pass rebuilds
        /// everything.
        /// </summary>
        protected UnitModel(UnitModelInitData initData)
        {
            this.actions = new List<IAction>();
            this.isColliderDirty = true;
            this.isTransformDirty = true;
            this.commandRadius = initData.commandRadius;
            this.priority = initData.priority;
            this.ammunitionTotalCost = initData.ammunitionTotalCost;
            this.ammunitionCurrentCost = initData.ammunitionCurrentCost;
            this.ammunitionFireCost = initData.ammunitionFireCost;
            this.weapon = initData.weaponTemplate;
            this.entity = initData.entity;
            // entity must be non-null, because terrain modifiers, morale impacts, properties and
            // special-ability properties are all read from it here.
            this.terrainModifiers = this.entity.terrainModifiers.terrains;
            this.moraleImpacts = this.entity.moraleImpacts;
            this.entProps = this.entity.properties;
            this.abilProps = this.entProps.specialAbilities.properties;
            this.position = initData.position;
            // The position is passed by reference to TerrainController.AdjustHeight, and the field
            // keeps whatever height that call leaves in it.
            TerrainController.instance.AdjustHeight(ref this.position, 0f);
            this.rotation = initData.rotation;
            this.hp = initData.hp;
            this.maxHP = initData.maxHP;
            // Rendered and alive dot counts start equal. Later they differ, because dead dots can
            // still be rendered.
            this.renderDots = (this.aliveDots = initData.aliveDots);
            this.maxDots = initData.maxDots;
            this.side = initData.side;
            this.kind = initData.kind;
            this.canCreateScout = initData.canCreateScout;
            this.strID = initData.strID;
            this.condition = initData.condition;
            this.morale = initData.morale;
            this.startData = initData.startData;
            this.currentData = initData.currentData;
            this.level = initData.level;
            this.isNameAutomatic = initData.isNameAutomatic;
            this.name = initData.name;
            this.id = initData.id;
            this.totalInflictedDamage = initData.totalInflictedDamage;
            this.heavyDamage = initData.heavyDamage;
            this.lightDamage = initData.lightDamage;
            this.isMeleeOnly = false;
            // minDepth comes from the per-kind table in MinDepth. UpdateDismountEntity refreshes
            // it when the kind changes.
            this.minDepth = MinDepth(this.kind);
            // fortification is still null here, so the arc comes from entProps.fireArcDegrees.
            this.UpdateFireArc();
            // Reload time and duration both start at 100. Together with the Reloaded flag below,
            // this makes the unit count as loaded at spawn.
            this.reloadTime = (this.reloadDuration = 100f);
            // flags[(int)EUnitState.Reloaded] starts set, which keeps reload from advancing in
            // UpdateModifiersThreadSafe.
            this.flags[(int)EUnitState.Reloaded] = true;
            // IsCaptured compares the current side with the entity's own side. A unit created on
            // the opposite side therefore starts with the Surrendered flag set, the same state
            // Surrender leaves behind.
            if (this.IsCaptured)
            {
                this.flags[(int)EUnitState.Surrendered] = true;
            }
        }

        /// <summary>
        /// Builds the interruption condition first. If it is already complete, the attack would end
        /// at once, so the condition is released and null is returned and no action is created.
        /// Otherwise the action gets the precondition (null for player units) and the condition.
        /// The action is returned but not added to actions.
        /// </summary>
        internal virtual IAction RangeAttackAction(UnitModel target)
        {
            ICondition condition = RangeAttackCondition(target);
            if (condition.IsComplete())
            {
                condition.Release();
                return null;
            }
            IPrecondition precondition = RangeAttackPrecondition();
            RangeAttack action = RangeAttack.Create(this, target, precondition, condition);
            return action;
        }

        public abstract Save.Unit.SavedUnit CreateSavedUnit();

        public abstract UnitModelInitData CreateInitData();

        public abstract bool CanSurrender { get; }

        public abstract float Command { get; }

        public abstract float MaxCommand { get; }

        /// <summary>
        /// Hands the unit to the planner's Shutter handling. CheckGlobalActions calls it when
        /// losses or morale pass the entity's shutter limits.
        /// </summary>
        public virtual void Shutter()
        {
            Planner.instance.Shutter(this);
        }

        public abstract EUnitType Type { get; }

        /// <summary>
        /// Only AI-controlled units (aiData set) must first pass the Unmerge precondition. Player
        /// units fire without it.
        /// </summary>
        protected virtual IPrecondition RangeAttackPrecondition()
        {
            if (!IsUnderAIControl)
            {
                return null;
            }
            return Unmerge.Create(this);
        }

        protected virtual ICondition RangeAttackCondition(UnitModel target)
        {
            return RangeAttackInterruption.Create(this, target);
        }

        /// <summary>
        /// Cancels every running action before building the idle one, so at most the new idle
        /// action remains in actions afterwards. Because it is stored in the list, a later
        /// CancelActions or ReleaseActions will reach it.
        /// </summary>
        public virtual IAction Idle()
        {
            CancelActions();
            IAction action = IdleAction;
            SetState(EUnitState.Idle, true);
            actions.Add(action);
            return action;
        }

        /// <summary>
        /// Each access creates a new Idle precondition bound to this unit. Callers own the result.
        /// </summary>
        protected virtual IPrecondition IdlePrecondition
        {
            get
            {
                return GOAP.Precondition.Idle.Create(this);
            }
        }

        /// <summary>
        /// The base idle action has no completion condition. Subclasses may override this.
        /// </summary>
        protected virtual ICondition IdleCondition
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a fresh Idle action on every access from the two overridable parts above. Idle()
        /// and subclasses use it.
        /// </summary>
        internal virtual IAction IdleAction
        {
            get
            {
                return GOAP.Action.Idle.Create(this, IdlePrecondition, IdleCondition);
            }
        }

        /// <summary>
        /// Returns a move that shifts this unit sideways out of overlap with idle allies, or null.
        /// Units with a positive keepPosPriority never unmerge. Allies in the melee area are kept
        /// only if they are not moving and their idle rectangles intersect this one. When several
        /// overlapping units could move, only the one with the shortest non-zero escape offset
        /// moves. The move carries OnUnmergeComplete so the flags set here are undone.
        /// </summary>
        internal IAction UnmergeAction()
        {
            // Only logs the repeated request and goes on, so a second unmerge can start while the
            // first is still running.
            if (flags[(int)EUnitState.Unmerging])
            {
                UnityEngine.Debug.LogError(this + "  Asking to unmerge for unmerging unit");
            }
            if (keepPosPriority > 0f)
            {
                return null;
            }
            // array is the shared neighbour pool, ended by a null entry. The loop below relies on
            // that terminator.
            Neighbor[] array = AlliesInArea(ERange.InMeleeAttackArea);
            int num = 0;
            int num2 = 0;
            while (array[num] != null)
            {
                UnitModel unit = array[num].unit;
                if (!unit.IsMoving && RotatedRect.IsIntersecting(idleRect.points, unit.idleRect.points))
                {
                    // Compacts the matching allies in place at the front of the pool. num2 never
                    // passes num, so no unread entry is overwritten.
                    array[num2++] = array[num];
                }
                num++;
            }
            if (num2 > 0)
            {
                // UnmergeOffset changes each tested unit's unmergeRect as a side effect, for this
                // unit and for every candidate ally.
                Vector3 vector = UnmergeOffset(this);
                float sqrMagnitude = vector.sqrMagnitude;
                bool flag = true;
                for (num = 0; num < num2; num++)
                {
                    Vector3 vector2 = UnmergeOffset(array[num].unit);
                    float sqrMagnitude2 = vector2.sqrMagnitude;
                    // An ally with a zero offset found no free spot, so it does not stop this
                    // unit. An ally with a strictly shorter offset does. For example, an own
                    // offset of 200 against an ally's 100 sets flag false, and this unit stays.
                    if (sqrMagnitude2 > 0f && sqrMagnitude2 < sqrMagnitude)
                    {
                        flag = false;
                        break;
                    }
                }
                if (vector.sqrMagnitude > 0f && flag)
                {
                    ExitCollisionWithFriendsOrEnemyInAttackRange exitCollisionWithFriendsOrEnemyInAttackRange = ExitCollisionWithFriendsOrEnemyInAttackRange.Create(this);
                    // If the collision condition already holds, no move is needed and the
                    // condition is released instead.
                    if (!exitCollisionWithFriendsOrEnemyInAttackRange.IsComplete())
                    {
                        // unmergePoints is one reused two-point list. The path runs from the
                        // current XZ position to that position plus the offset.
                        unmergePoints[0] = new Vector2(position.x, position.z);
                        unmergePoints[1] = new Vector2(position.x + vector.x, position.z + vector.z);
                        Path path = Path.Create(unmergePoints, dir);
                        // flags[(int)EUnitState.Oblique] is forced on for the move and its previous value saved;
                        // OnUnmergeComplete restores it and clears flags[(int)EUnitState.Unmerging], on completion or
                        // cancel.
                        obliqueStateToRestore = flags[(int)EUnitState.Oblique];
                        flags[(int)EUnitState.Oblique] = true;
                        flags[(int)EUnitState.Unmerging] = true;
                        return GOAP.Action.Move.Create(this, path, OnUnmergeComplete, exitCollisionWithFriendsOrEnemyInAttackRange, null, false, EMovementMode.Default, EFormation.Default);
                    }
                    exitCollisionWithFriendsOrEnemyInAttackRange.Release();
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for a free spot by sliding unmergeRect sideways along the unit's local X axis.
        /// For each step i from 0 to 49 it tries left (-100·i) and then right (+100·i), so the
        /// order is 0, 0, -100, +100, -200, +200 and so on up to ±4900. The first spot that
        /// UnitManager accepts wins. If none is accepted, or the accepted one is the unshifted i =
        /// 0 spot, the result is the zero vector, which callers read as no offset. unmergeRect is
        /// left at the last tested spot.
        /// </summary>
        private static Vector3 UnmergeOffset(UnitModel unit)
        {
            Vector3 result = Vector3.zero;
            for (int i = 0; i < 50; i++)
            {
                // TransformDirection rotates the local offset into world space. For i = 3 this
                // gives a 300-unit vector along the unit's local negative X axis.
                Vector3 a = unit.transform.TransformDirection(-100f * (float)i, 0f, 0f);
                unit.unmergeRect.Update(unit.idleRect, a.x, a.z);
                if (MonoBehaviourSingleton<UnitManager>.instance.IsGoodTargetForUnmerge(unit))
                {
                    MonoBehaviourSingleton<UnitManager>.instance.IsGoodTargetForUnmerge(unit);
                    result = a;
                    break;
                }
                a = unit.transform.TransformDirection(100f * (float)i, 0f, 0f);
                unit.unmergeRect.Update(unit.idleRect, a.x, a.z);
                if (MonoBehaviourSingleton<UnitManager>.instance.IsGoodTargetForUnmerge(unit))
                {
                    MonoBehaviourSingleton<UnitManager>.instance.IsGoodTargetForUnmerge(unit);
                    result = a;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Called when the unmerge move completes or is cancelled. It restores the Oblique flag
        /// saved in UnmergeAction and clears Unmerging so another unmerge can be requested.
        /// </summary>
        private static void OnUnmergeComplete(UnitModel unit, bool isCanceled)
        {
            unit.flags[(int)EUnitState.Oblique] = unit.obliqueStateToRestore;
            unit.flags[(int)EUnitState.Unmerging] = false;
        }

        /// <summary>
        /// Switches the unit into retreat. The order matters: running actions are cancelled, the
        /// group, placeholder or fortification, hold and hold-fire are all released before the
        /// Retreating flag is set. Locking the unit also takes it out of the player's selection.
        /// The new retreat action is the only entry left in actions.
        /// </summary>
        public virtual IAction Retreat()
        {
            CancelActions();
            ExitFromGroup();
            ReleasePlaceholder();
            CancelHold();
            CancelHoldFire();
            // A supply unit whose morale is not above retreatMorale.y gets CanCrossBorder.
            // IsSurrounded then also treats border navmesh areas as walkable for it.
            if (kind == EUnitKind.Supply && !RetreatOverCondition)
            {
                SetState(EUnitState.CanCrossBorder, true);
            }
            SetState(EUnitState.Retreating, true);
            Locked = true;
            IAction action = RetreatAction();
            SendBattleHudMessage("ShowRoutNotification");
            actions.Add(action);
            return action;
        }

        /// <summary>
        /// The retreat must first pass a rotation precondition before it runs.
        /// </summary>
        protected virtual IPrecondition RetreatPrecondition
        {
            get
            {
                return RetreatRotationPrecondition.Create(this);
            }
        }

        /// <summary>
        /// The retreat ends when the IsRetreatOver condition completes.
        /// </summary>
        protected virtual ICondition RetreatCondition
        {
            get
            {
                return IsRetreatOver.Create(this);
            }
        }

        /// <summary>
        /// The retreat is a DummyAction that carries only the precondition and condition above,
        /// plus the two flags passed here.
        /// </summary>
        internal virtual IAction RetreatAction()
        {
            return DummyAction.Create(this, RetreatPrecondition, RetreatCondition, false, true);
        }

        /// <summary>
        /// Cancels from the newest action to the oldest, then empties the list. Cancelled actions
        /// are not released here, whereas ReleaseActions releases them.
        /// </summary>
        public void CancelActions()
        {
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                actions[i].Cancel();
            }
            actions.Clear();
        }

        /// <summary>
        /// Releases actions newest first and clears the list. Kill uses this instead of
        /// CancelActions.
        /// </summary>
        public void ReleaseActions()
        {
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                actions[i].Release();
            }
            actions.Clear();
        }

        /// <summary>
        /// Raised only by the IntHP setter, and only when the rounded-up HP actually changes.
        /// </summary>
        public event System.Action<int> OnIntHPChanged;

        /// <summary>
        /// Raised as the last step of Kill, after the view, HUD and actions are gone. Destroy
        /// clears all subscribers.
        /// </summary>
        public event System.Action<UnitModel> OnDeath;

        /// <summary>
        /// Returns uint.MaxValue when the unit has no corps controller, so callers can tell "no
        /// corps" from a real id.
        /// </summary>
        public uint CorpsId
        {
            get
            {
                if (this.corpsCtrl != null)
                {
                    return this.corpsCtrl.id;
                }
                return uint.MaxValue;
            }
        }

        /// <summary>
        /// Returns uint.MaxValue when the unit has no division controller.
        /// </summary>
        public uint DivisionId
        {
            get
            {
                if (this.divisionCtrl != null)
                {
                    return this.divisionCtrl.id;
                }
                return uint.MaxValue;
            }
        }

        public bool ShowDebugAI { get; set; }

        /// <summary>
        /// Creates the five modifiers that every kind shares. limberingModifier and
        /// cavalryDismounting are not created here. They are protected fields left for subclasses,
        /// and UpdateModifiersThreadSafe null-checks them.
        /// </summary>
        protected virtual void CreateModifiers()
        {
            fatigueModifier = new GOAP.Modifier.Fatigue(this);
            moraleModifier = new GOAP.Modifier.Morale(this);
            chargeModifier = new Charge(this);
            reloadModifier = new Reload(this);
            aimingModifier = new GOAP.Modifier.Aiming(this);
        }

        /// <summary>
        /// Completes construction once a scene transform exists. It must run after the constructor
        /// and before any per-frame update, and later steps depend on earlier ones, as noted below.
        /// </summary>
        public void Init(Transform transform)
        {
            transform.parent = MonoBehaviourSingleton<UnitManager>.instance.UnitsParent(entity.properties.side);
            this.transform = transform;
            // AssignArmyOrder must come before RecalcSkills, because ApplySkills reads the
            // campaign general it sets.
            AssignArmyOrder();
            RecalcSkills();
            UpdateUnmergeRectScale();
            rangeScale = 1f;
            // Only units whose index is not 255 subscribe to game-field changes. Kill
            // unsubscribes.
            if (IsAlive)
            {
                TerrainController.instance.OnGameFieldChanged += OnGameFieldChanged;
            }
            transform.rotation = Quaternion.Euler(0f, rotation, 0f);
            // The Position setter writes transform.position, so the transform must already be
            // assigned. It also recomputes InBounds, which can register the unit with
            // CommanderManager.
            Position = this.position;
            // Clears the per-side damage table and the surrender probability. For player units it
            // may post notifications from whatever damage the table already holds.
            ResetAccumulatedDamage();
            // Allocates all 64 LOS grids (MaxGridsCount). UpdateTerrainModifiers fills them and
            // reports how many are in use in losGridsCount.
            for (int i = 0; i < 64; i++)
            {
                this.losGrids[i] = new LOSGrid();
            }
            this.flags[(int)EUnitState.Dismounted] = (this.kind != EUnitKind.Cavalry);
            // BaseSpeed adds skillData.moveSpeed, so RecalcSkills has to run first.
            this.maxSpeed = this.BaseSpeed;
            this.Direction = transform.forward;
            this.UpdateFireArc();
            this.appearance = MonoBehaviourSingleton<UnitPreference>.instance.AppearanceForKind(this.kind);
            // Modifiers must exist before InitRegiments, because the regiment modifier takes
            // moraleModifier.ThresholdModifiers.
            this.CreateModifiers();
            this.InitRegiments();
            this.UpdateTerrainModifiers();
            // The view is built after the regiments and between two terrain updates, so both the
            // view and the modifiers see current terrain data.
            this.view = new UnitView(this, this.weapon);
            this.UpdateTerrainModifiers();
            this.fatigueModifier.Update(0f);
            // One UpdateModifiers(true) pass and one zero-time threaded pass fill ranges, melee,
            // efficiency, cover and the mass centre before the first frame.
            this.UpdateModifiers(true);
            this.UpdateModifiersThreadSafe(0f);
            // Sets the rounded-up HP. OnIntHPChanged fires here if any subscriber already exists
            // and the value differs from 0.
            this.IntHP = Mathf.CeilToInt(this.hp);
            if (this.IsAlive)
            {
                this.CreateBattleHud();
            }
            LevelManager.objectsTracker.AddTrackedObject(this, strID);
        }

        /// <summary>
        /// Allocates the dot array only on the first call, while dots is still null. Cavalry gets
        /// dismountSoldiers times as many slots; for example 20 max dots and a setting of 3 give 60
        /// slots. Only the first renderDots slots get Dot objects. meleeDots is resized to match
        /// and the regiment modifier is rebuilt every time, which UpdateDismountEntity relies on.
        /// </summary>
        private void InitRegiments()
        {
            if (this.dots == null)
            {
                this.dots = new Dot[this.maxDots * ((this is CavalryModel) ? ((int)Config.gameSettings.unitSettings.cavalry.dismountSoldiers) : 1)];
                for (int i = 0; i < this.renderDots; i++)
                {
                    this.dots[i] = new Dot();
                }
            }
            this.meleeDots = new Dot[this.dots.Length];
            this.meleeDotsCount = 0;
            this.regimentModifier = new GOAP.Modifier.Regiment(this, this.moraleModifier.ThresholdModifiers);
            this.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
            this.lineFormationSize = this.CalcSize(EFormation.Line);
        }

        /// <summary>
        /// Takes a dead unit out of play. Fortification, group, selection and target links are
        /// cleared first, then the view and HUD are destroyed, the actions released, and OnDeath
        /// raised last. Modifiers and the GameObject are left for Destroy.
        /// </summary>
        public virtual void Kill()
        {
            this.strongestAttacker = null;
            // The Fortification setter frees the fortification's assigned-unit link and recomputes
            // fire arc, cover and melee.
            this.Fortification = null;
            TerrainController.instance.OnGameFieldChanged -= OnGameFieldChanged;
            this.ExitFromGroup();
            MonoBehaviourSingleton<GameInputController>.instance.RemoveFromSelection(this);
            if (this.side == RuntimeVars.playerSide)
            {
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.armyOrder.MarkDirty();
            }
            this.Selected = false;
            // Clearing Target lowers the old target's targetedCount for units that are not
            // melee-only.
            this.Target = null;
            this.view.Destroy();
            this.DestroyBattleHud();
            this.ReleaseActions();
            if (OnDeath != null)
            {
                OnDeath(this);
            }
        }

        /// <summary>
        /// Final teardown. It clears every event, destroys and nulls the five modifiers from
        /// CreateModifiers, drops the view, appearance and property references, and destroys the
        /// GameObject. Members used after this will find those references null.
        /// </summary>
        public virtual void Destroy()
        {
            this.OnIntHPChanged = null;
            this.OnMovementModeChanged = null;
            this.OnDeath = null;
            this.view = null;
            this.moraleModifier.Destroy();
            this.moraleModifier = null;
            this.chargeModifier.Destroy();
            this.chargeModifier = null;
            this.aimingModifier.Destroy();
            this.aimingModifier = null;
            this.reloadModifier.Destroy();
            this.reloadModifier = null;
            this.fatigueModifier.Destroy();
            this.fatigueModifier = null;
            this.appearance = null;
            this.entProps = null;
            this.abilProps = null;
            this.mostVisibleEnemy = null;
            UnityEngine.Object.Destroy(this.transform.gameObject);
        }

        /// <summary>
        /// Builds the hover hint from the helpers below: the kind in upper case, the weapon
        /// summary, then morale and fatigue joined by a semicolon, then cover and move state, each
        /// on its own line.
        /// </summary>
        public virtual string GetHint()
        {
            string arg = this.GetWeapon();
            string moraleStateString = this.GetMorale(this.Morale);
            string arg2 = this.GetFatigue(this.Condition);
            string coverString = this.GetCover(this.Cover);
            return string.Format("{0}\n {1}\n {2};{3}\n {4}\n{5}", new object[]
            {
                this.GetUnitKind().ToUpper(),
                arg,
                moraleStateString,
                arg2,
                coverString,
                GetMoveState()
            });
        }

        /// <summary>
        /// Grades melee by the ratio of melee damage to the shock-cavalry threshold, and range by
        /// effective range. Later checks overwrite earlier ones, so the highest band reached wins.
        /// For example, a ratio of 0.7 and a range of 350 give "Above medium range;strong melee".
        /// </summary>
        protected string GetWeapon()
        {
            string strMlelee = "weak melee";
            if (Weapon.meleeDamage / Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold >= 0.3f)
            {
                strMlelee = "average melee";
            }
            if (Weapon.meleeDamage / Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold >= 0.6f)
            {
                strMlelee = "strong melee";
            }
            if (Weapon.meleeDamage / Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold >= 1f)
            {
                strMlelee = "devastating melee";
            }
            string str = "Short range;";
            if (Weapon.effectiveRange >= 200f)
            {
                str = "Medium range;";
            }
            if (Weapon.effectiveRange >= 300f)
            {
                str = "Above medium range;";
            }
            if (Weapon.effectiveRange >= 400f)
            {
                str = "Long range;";
            }
            return str + strMlelee;
        }

        /// <summary>
        /// Bands are checked from the top down: 0.9 and above is "Fortified", 0.75 "Well
        /// protected", 0.5 "Protected", 0.25 "Average cover", and anything lower is "Low cover". A
        /// cover of 0.6, for example, gives "Protected".
        /// </summary>
        protected string GetCover(float cover)
        {
            if (cover >= 0.9f)
            {
                return "Fortified";
            }
            if (cover >= 0.75f)
            {
                return "Well protected";
            }
            if (cover >= 0.5f)
            {
                return "Protected";
            }
            if (cover >= 0.25f)
            {
                return "Average cover";
            }
            return "Low cover";
        }

        /// <summary>
        /// Cavalry counts as shock only when melee damage is strictly greater than the threshold.
        /// Damage equal to the threshold gives "Carbine Cavalry".
        /// </summary>
        protected string GetUnitKind()
        {
            if (Kind == EUnitKind.Supply)
            {
                return "Supply wagon";
            }
            if(Kind == EUnitKind.Skirmish)
            {
                return "Skirmishers";
            }
            if (Kind == EUnitKind.Artillery)
            {
                return "Artillery";
            }
            if (Kind == EUnitKind.Infantry)
            {
                return "Infantry";
            }
            if (Kind == EUnitKind.General)
            {
                return "General";
            }
            if (Kind == EUnitKind.Cavalry)
            {
                if (Weapon.meleeDamage > Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold)
                {
                    return "Shock Cavalry";
                }
                return "Carbine Cavalry";
            }
            else
                return "Unknown";
        }

        /// <summary>
        /// Artillery reports only whether it is limbered. Other kinds report the first state found
        /// in this order: fortified, running, charging, in melee, moving, and otherwise idle.
        /// </summary>
        protected string GetMoveState()
        {
            if (this.Kind == EUnitKind.Artillery)
            {
                if (this.flags[(int)EUnitState.Limbered])
                {
                    return "Limbered";
                }
                return "Deployed";
            }
            else
            {
                if (this.fortification != null)
                {
                    return "Fortified";
                }
                if (this.flags[(int)EUnitState.Running])
                {
                    return "Running";
                }
                if (this.flags[(int)EUnitState.Charging])
                {
                    return "Charging";
                }
                if (this.flags[(int)EUnitState.MeleeCombat])
                {
                    return "In melee";
                }
                if (this.flags[(int)EUnitState.Walking])
                {
                    return "Moving";
                }
                return "Idle";
            }
        }

        /// <summary>
        /// Compares against the UnitPreference thresholds from fresh downwards, so they are
        /// expected to fall in that order. Anything below veryTired is "Exhausted".
        /// </summary>
        protected string GetFatigue(float condition)
        {
            UnitPreference.FatigueThreshold fatigueThreshold = MonoBehaviourSingleton<UnitPreference>.instance.fatigueThreshold;
            if (condition >= fatigueThreshold.fresh)
            {
                return "Fresh";
            }
            if (condition >= fatigueThreshold.warmedUp)
            {
                return "Warmed";
            }
            if (condition >= fatigueThreshold.tired)
            {
                return "Tired";
            }
            if (condition >= fatigueThreshold.veryTired)
            {
                return "Very tired";
            }
            return "Exhausted";
        }

        /// <summary>
        /// Checks morale thresholds from heroic downwards. Anything below wavering is "Routing
        /// morale".
        /// </summary>
        protected string GetMorale(float morale)
        {
            UnitPreference.MoraleThreshold moraleThreshold = MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold;
            if (morale >= moraleThreshold.heroic)
            {
                return "Heroic morale";
            }
            if (morale >= moraleThreshold.eager)
            {
                return "Eager morale";
            }
            if (morale >= moraleThreshold.confident)
            {
                return "Confident morale";
            }
            if (morale >= moraleThreshold.steady)
            {
                return "Steady morale";
            }
            if (morale >= moraleThreshold.wavering)
            {
                return "Wavering morale";
            }
            return "Routing morale";
        }

        /// <summary>
        /// Entity speed plus the skill speed bonus. Init and UpdateDismountEntity copy it into
        /// maxSpeed.
        /// </summary>
        public virtual float BaseSpeed
        {
            get
            {
                return this.entProps.speed + this.skillData.moveSpeed;
            }
        }

        /// <summary>
        /// A fortification's fire arc replaces the entity's. invFireArcTan is 0.5 divided by the
        /// tangent of half the arc in radians (0.017453292 is π/180); a 90° arc gives 0.5/tan 45° =
        /// 0.5.
        /// </summary>
        public void UpdateFireArc()
        {
            if (this.fortification != null)
            {
                this.fireArcDegrees = this.fortification.modifiers.fireArc;
            }
            else
            {
                this.fireArcDegrees = this.entProps.fireArcDegrees;
            }
            this.invFireArcTan = 0.5f / Mathf.Tan(this.fireArcDegrees * 0.017453292f / 2f);
        }

        /// <summary>
        /// Looks up the battle unit that has the corps controller's id and keeps its init data as
        /// GeneralModelInitData. If there is no corps, no such unit, or the init data is not of
        /// that type, campaignGeneral ends up null.
        /// </summary>
        public virtual void AssignArmyOrder()
        {
            if (this.corpsCtrl == null)
            {
                this.campaignGeneral = null;
                return;
            }
            BattleUnit unit = BattleController.instance.GetUnit(this.corpsCtrl.id);
            if (unit != null)
            {
                this.campaignGeneral = (unit.initData as GeneralModelInitData);
                return;
            }
            this.campaignGeneral = null;
        }

        /// <summary>
        /// Runs at the end of every UpdateModifiersThreadSafe. For player units it first posts HUD
        /// notifications from the damage gathered since the previous reset, then clears all 6×5
        /// cells. A surrender roll in CheckGlobalActions therefore only sees surrenderProbability
        /// added since the last reset.
        /// </summary>
        private void ResetAccumulatedDamage()
        {
            if (this.side == RuntimeVars.playerSide)
            {
                // The melee notice looks at column 0 of rows 0, 1 and 3, where rows are attack
                // sides and columns are attack types.
                if (this.damagePerAttackSide[0, 0] > 0f || this.damagePerAttackSide[1, 0] > 0f || this.damagePerAttackSide[3, 0] > 0f)
                {
                    SendBattleHudMessage("ShowMeleeNotification");
                }
                // Flank notices are skipped while fortified or when morale is at or below the
                // entity's flankedNotificationMorale. They read columns 1 to 4 of rows 0 and 1,
                // and the rear notice reads columns 1 to 4 of row 3.
                if (this.fortification == null && this.morale > this.entity.flankedNotificationMorale)
                {
                    if (this.damagePerAttackSide[0, 4] > 0f || this.damagePerAttackSide[0, 3] > 0f || this.damagePerAttackSide[0, 2] > 0f || this.damagePerAttackSide[0, 1] > 0f || this.damagePerAttackSide[1, 4] > 0f || this.damagePerAttackSide[1, 3] > 0f || this.damagePerAttackSide[1, 2] > 0f || this.damagePerAttackSide[1, 1] > 0f)
                    {
                        SendBattleHudMessage("ShowFlankedNotification");
                    }
                    if (this.damagePerAttackSide[3, 4] > 0f || this.damagePerAttackSide[3, 3] > 0f || this.damagePerAttackSide[3, 2] > 0f || this.damagePerAttackSide[3, 1] > 0f)
                    {
                        SendBattleHudMessage("ShowRearFlankedNotification");
                    }
                }
            }
            for (int i = 5; i >= 0; i--)
            {
                for (int j = 4; j >= 0; j--)
                {
                    this.damagePerAttackSide[i, j] = 0f;
                }
            }
            this.surrenderProbability = 0f;
        }

        /// <summary>
        /// Subscribed in Init and removed in Kill. Boundary changes go through the InBounds setter,
        /// so validity and registration follow.
        /// </summary>
        private void OnGameFieldChanged()
        {
            this.InBounds = TerrainController.instance.InGameFieldBounds(this.position);
        }

        /// <summary>
        /// The minimum formation depth for each kind. Kinds not listed, such as infantry and
        /// skirmishers, use 15.
        /// </summary>
        public static float MinDepth(EUnitKind kind)
        {
            switch (kind)
            {
                case EUnitKind.Artillery:
                    return 60f;
                case EUnitKind.Cavalry:
                    return 50f;
                case EUnitKind.General:
                    return 60f;
                case EUnitKind.Supply:
                    return 50f;
                default:
                    return 15f;
            }
        }

        /// <summary>
        /// Swaps the unit to the entity for another kind, for example when cavalry dismounts, and
        /// keeps its soldiers' dot state. The old dots are held aside, dots is set to null so
        /// InitRegiments allocates a new array, and all three dot counts become the entity's view
        /// curve evaluated at the current hp. Each new slot takes a copy of the next non-null old
        /// dot, walking the old array round-robin. The view's dot and line flags survive the view
        /// being rebuilt.
        /// </summary>
        public void UpdateDismountEntity(EUnitKind newKind)
        {
            if (newKind == this.kind)
            {
                return;
            }
            Dot[] array = this.dots;
            int aliveDots = this.aliveDots;
            this.dots = null;
            this.kind = newKind;
            // The entity asset name is the entity's side followed by the new kind's name.
            this.entity = Entity.Load(this.entity.properties.side + this.kind.ToString());
            this.entProps = this.entity.properties;
            this.abilProps = this.entProps.specialAbilities.properties;
            this.terrainModifiers = this.entity.terrainModifiers.terrains;
            this.maxSpeed = this.BaseSpeed;
            this.UpdateFireArc();
            this.appearance = MonoBehaviourSingleton<UnitPreference>.instance.AppearanceForKind(this.kind);
            bool renderDots = this.view.RenderDots;
            bool renderLines = this.view.RenderLines;
            this.view.Destroy();
            this.renderDots = (this.aliveDots = (this.maxDots = Mathf.RoundToInt(this.entity.viewDependency.Evaluate(this.hp))));
            this.InitRegiments();
            int num = 0;
            // num is pre-incremented across all slots, so with 4 old dots and 2 new slots, slot 0
            // copies old dot 1 and slot 1 copies old dot 2. If the old alive count is 0, the inner
            // loop never runs and each slot stays null.
            for (int i = 0; i < this.aliveDots; i++)
            {
                this.dots[i] = null;
                for (int j = 0; j < aliveDots; j++)
                {
                    Dot dot = array[++num % aliveDots];
                    if (dot != null)
                    {
                        this.dots[i] = new Dot(dot);
                        break;
                    }
                }
            }
            this.view = new UnitView(this, this.weapon)
            {
                RenderDots = renderDots,
                RenderLines = renderLines
            };
            // The formation is rebuilt after the view so the regiment and view both work from the
            // new dot set.
            this.regimentModifier.RebuildFormation();
            this.lineFormationSize = this.CalcSize(EFormation.Line);
            this.minDepth = MinDepth(this.kind);
            this.UpdateUnmergeRectScale();
        }

        /// <summary>
        /// Player units use the entity's unmerge rectangle scale as it is. Other sides multiply
        /// each axis by their commander's factor; for example (1, 1) × (1.2, 0.8) gives (1.2, 0.8).
        /// Surrender calls this again because the side changes.
        /// </summary>
        public void UpdateUnmergeRectScale()
        {
            this.unmergerRectScale = this.entProps.unmergerRectScale;
            if (this.side != RuntimeVars.playerSide)
            {
                Vector2 unmergerRectScaleFactor = AI.CommanderManager.instance.GetSettings(this.side).unmergerRectScaleFactor;
                this.unmergerRectScale.x = this.unmergerRectScale.x * unmergerRectScaleFactor.x;
                this.unmergerRectScale.y = this.unmergerRectScale.y * unmergerRectScaleFactor.y;
            }
        }

        /// <summary>
        /// True once morale is strictly above the upper retreat bound retreatMorale.y. Retreat uses
        /// it to decide whether a supply unit may cross borders.
        /// </summary>
        public virtual bool RetreatOverCondition
        {
            get
            {
                return this.morale > this.entity.retreatMorale.y;
            }
        }

        /// <summary>
        /// True while any of the three withdrawal states is set: full retreat, fallback, or
        /// wavering fallback.
        /// </summary>
        public bool IsRetreatingWavering
        {
            get
            {
                return this.flags[(int)EUnitState.Retreating] || this.flags[(int)EUnitState.Fallback] || this.flags[(int)EUnitState.WaveringFallback];
            }
        }

        /// <summary>
        /// True when, for every enemy in the threat area (captives excluded),
        /// UnitUtil.HasEnemiesOnPathToTarget from that enemy to this unit returns true. One enemy
        /// with a false result makes it false, and with no enemies nearby it is true.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                Neighbor[] array = this.EnemiesInArea(ERange.InThreatArea, true);
                bool result = true;
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] == null)
                    {
                        break;
                    }
                    if (!UnitUtil.HasEnemiesOnPathToTarget(array[i].unit, this, true, 0f))
                    {
                        result = false;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The getter reports whether dismounting is under way. The setter starts or stops it.
        /// </summary>
        public bool IsDismounting
        {
            get
            {
                return this.flags[(int)EUnitState.Dismounting];
            }
            set
            {
                // The setter compares against enableDismounting while the getter reports
                // flags[(int)EUnitState.Dismounting].
                if (value == this.enableDismounting)
                {
                    return;
                }
                // Enabling on a player unit that is not moving first drops hold position and goes
                // idle. Then the regiment starts dismounting. Disabling stops it and switches the
                // entity back to cavalry through UpdateDismountEntity.
                if (value)
                {
                    if (!this.IsUnderAIControl && !this.isInMove)
                    {
                        if (this.flags[(int)EUnitState.HoldingPosition])
                        {
                            this.CancelHoldFlag();
                            this.flags[(int)EUnitState.HoldingPosition] = false;
                        }
                        this.Idle();
                    }
                    this.regimentModifier.StartDismounting();
                }
                else
                {
                    this.regimentModifier.StopDismounting();
                    this.UpdateDismountEntity(EUnitKind.Cavalry);
                }
                // Both directions stop attack effects and restart the cavalryDismounting modifier,
                // so that modifier must exist for this unit kind.
                this.view.StopAttackEffects();
                this.cavalryDismounting.Start();
                this.enableDismounting = value;
            }
        }

        public float PlaceholderPriority
        {
            get
            {
                return this.PlaceholderPriorityForTargetPos(this.position);
            }
        }

        /// <summary>
        /// Returns 0 when no placeholder radius is set. Otherwise it scales keepPosPriority by the
        /// keep-placeholder curve at distance from initialPos divided by radius. For example,
        /// radius 200 and a target 100 away read the curve at 0.5.
        /// </summary>
        public float PlaceholderPriorityForTargetPos(Vector3 pos)
        {
            if (this.placeholderRadius <= 0f)
            {
                return 0f;
            }
            float magnitude = Extensions.ConvertPos(pos - this.initialPos).magnitude;
            return this.keepPosPriority * MonoBehaviourSingleton<UnitPreference>.instance.keepPlaceHolderCurve.Evaluate(magnitude / this.placeholderRadius);
        }

        /// <summary>
        /// Dead units are not restored when a save is loaded. Subclasses may narrow this further.
        /// </summary>
        public virtual bool RestoreOnLoad
        {
            get
            {
                return this.IsAlive;
            }
        }

        /// <summary>
        /// Only living units carry over to the next mission unless a subclass overrides this.
        /// </summary>
        public virtual bool CanTransitToNextMission
        {
            get
            {
                return this.IsAlive;
            }
        }

        public virtual string GetTerrainHint(ETerrain terrain)
        {
            return null;
        }

        /// <summary>
        /// PlayShootingEffects pushes reducedStealthTime forward. Until it passes, StealthRange is
        /// multiplied by shootStealthModifier.
        /// </summary>
        public bool IsReducedStealth
        {
            get
            {
                return this.reducedStealthTime > RuntimeVars.time;
            }
        }

        /// <summary>
        /// The weapon's low spread is scaled by the firearms curve at the actual firearms skill,
        /// the accuracy skill is added, and then shell or canister multipliers apply. Because the
        /// multiplier comes last it also scales the accuracy bonus: (0.4 × 1.0 + 0.1) × 2 = 1.0.
        /// </summary>
        public float ProjectileRandLow
        {
            get
            {
                float num = this.weapon.randLow * MonoBehaviourSingleton<UnitPreference>.instance.firearmsLowDependency.Evaluate(this.actualData.firearms);
                num += this.skillData.accuracy;
                switch (this.shootType)
                {
                    case EShootType.SolidShot:
                        break;
                    case EShootType.Shell:
                        num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.shellProjectileRandLowModifier;
                        break;
                    case EShootType.Canister:
                        num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.canisterProjectileRandLowModifier;
                        break;
                    default:
                        break;
                }
                return num;
            }
        }

        /// <summary>
        /// The high spread is scaled by its own firearms curve and the accuracy skill is added
        /// after scaling. Unlike the low spread, no shoot-type multiplier applies.
        /// </summary>
        public float ProjectileRandHi
        {
            get
            {
                float num = this.weapon.randHi;
                num *= MonoBehaviourSingleton<UnitPreference>.instance.firearmsHiDependency.Evaluate(this.actualData.firearms);
                return num + this.skillData.accuracy;
            }
        }

        /// <summary>
        /// Caches the result of TheMostVisibleEnemy. It recomputes when the cached entry is at
        /// least 0.5 s old, is null, or its unit is invalid or no longer visible. The stored time
        /// gets 0–0.2 s of random delay, so units spread their rescans over 0.5–0.7 s. A null
        /// result forces a rescan on every access.
        /// </summary>
        public Neighbor MostVisibleEnemy
        {
            get
            {
                if (this.mostVisibleEnemyTime + 0.5f <= RuntimeVars.realtimeSinceStartup || this.mostVisibleEnemy == null || (this.mostVisibleEnemy != null && (!this.mostVisibleEnemy.unit.IsValid || !this.mostVisibleEnemy.unit.flags[(int)EUnitState.VisibleToEnemy])))
                {
                    this.mostVisibleEnemy = this.TheMostVisibleEnemy();
                    this.mostVisibleEnemyTime = RuntimeVars.realtimeSinceStartup + RandomHelper.Range(0f, 0.2f);
                }
                return this.mostVisibleEnemy;
            }
        }

        /// <summary>
        /// Does nothing when the unit is not in a group formation.
        /// </summary>
        public void ExitFromGroup()
        {
            if (this.groupFormation == null)
            {
                return;
            }
            this.groupFormation.RemoveUnit(this);
        }

        /// <summary>
        /// Write-only. A new value is stored as requested and applied only after
        /// formationApplyDelay, inside UpdateModifiers. Setting the value already requested leaves
        /// the timer alone, while each different value restarts the delay.
        /// </summary>
        public EFormation Formation
        {
            set
            {
                if (this.requestedFormation == value)
                {
                    return;
                }
                this.requestedFormation = value;
                this.formationApplyTime = RuntimeVars.time + MonoBehaviourSingleton<UnitPreference>.instance.formationApplyDelay;
            }
        }

        /// <summary>
        /// Reacts only to real changes. Validity also depends on index and the Shutter flag, so the
        /// setter compares IsValid before and after the change and registers or unregisters the
        /// unit only when validity itself flips.
        /// </summary>
        public bool InBounds
        {
            get
            {
                return this.inBounds;
            }
            private set
            {
                if (this.inBounds == value)
                {
                    return;
                }
                if (this.side == RuntimeVars.playerSide)
                {
                    MonoBehaviourSingleton<BattleUIController>.instance.pages.general.armyOrder.MarkDirty();
                }
                bool isValid = this.IsValid;
                this.inBounds = value;
                bool isValid2 = this.IsValid;
                if (isValid != isValid2)
                {
                    // On becoming valid, the unit rejoins CommanderManager and is unlocked if its
                    // AI data holds a defense frontline or an attack objective.
                    if (isValid2)
                    {
                        CommanderManager.instance.AddUnit(this);
                        if (this.aiData != null)
                        {
                            if (this.aiData.defenseFrontline != null)
                            {
                                this.Locked = false;
                            }
                            if (this.aiData.attackObjective != null)
                            {
                                this.Locked = false;
                            }
                        }
                        return;
                    }
                    // On becoming invalid, the unit leaves selection, colliders and the
                    // commander's roster.
                    MonoBehaviourSingleton<GameInputController>.instance.RemoveFromSelection(this);
                    MonoBehaviourSingleton<UnitManager>.instance.RemoveUnitCollider(this);
                    CommanderManager.instance.RemoveUnit(this);
                }
            }
        }

        /// <summary>
        /// Writes the position and transform and refreshes InBounds. The collider is marked dirty
        /// only after the XZ distance from oldPos exceeds 50 (2500 is 50 squared), and oldPos then
        /// moves to the new point. Two steps of 30 along X therefore leave it clean after the first
        /// (900) and dirty after the second (3600). The transform is marked dirty on every set.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                float num = oldPos.x - value.x;
                float num2 = oldPos.z - value.z;
                if (num * num + num2 * num2 > 2500f)
                {
                    oldPos = value;
                    this.isColliderDirty = true;
                }
                this.isTransformDirty = true;
                this.position = value;
                transform.position = value;
                InBounds = TerrainController.instance.InGameFieldBounds(position);
            }
        }

        /// <summary>
        /// The XZ position as a Vector2, with z stored in y. The 2D neighbour and arrow code uses
        /// this.
        /// </summary>
        public Vector2 PositionV2
        {
            get
            {
                return new Vector2(this.position.x, this.position.z);
            }
        }

        /// <summary>
        /// Built from the position and the yaw in rotation, with unit scale. WorldToLocalMatrix
        /// inverts it again on every access.
        /// </summary>
        public Matrix4x4 LocalToWorldMatrix
        {
            get
            {
                return Matrix4x4.TRS(this.position, Quaternion.Euler(0f, rotation, 0f), Vector3.one);
            }
        }

        public Matrix4x4 WorldToLocalMatrix
        {
            get
            {
                return this.LocalToWorldMatrix.inverse;
            }
        }

        public float Priority
        {
            get
            {
                return this.priority;
            }
        }

        /// <summary>
        /// Returns aiRange, which UpdateModifiersThreadSafe recomputes each tick as effective range
        /// times aiRangeModifier.
        /// </summary>
        public float ResponseAreaRadius
        {
            get
            {
                return this.aiRange;
            }
        }

        /// <summary>
        /// Answers from the neighbour list, so a unit that is not a current neighbour is never in
        /// the area.
        /// </summary>
        public bool IsUnitInAIResponseArea(UnitModel unit)
        {
            return this.InArea(unit, ERange.InAIResponseArea);
        }

        public bool IsUnitInAICaptureArea(UnitModel unit)
        {
            return this.InArea(unit, ERange.InMeleeAttackArea);
        }

        public bool IsValid
        {
            get
            {
                // index 255 (byte.MaxValue, also the field default) marks a unit that is not
                // alive. Validity additionally needs the unit in bounds and flags[(int)EUnitState.Shutter] clear.
                return this.index != byte.MaxValue && this.inBounds && !this.flags[(int)EUnitState.Shutter];
            }
        }

        public bool IsAlive
        {
            get
            {
                return this.index != byte.MaxValue;
            }
        }

        public string DebugName
        {
            get
            {
                return this.name;
            }
        }

        public float UserData { get; set; }

        /// <summary>
        /// Compares the new direction with the last one that marked the collider dirty. A dot
        /// product below 0.966 (for unit-length vectors, a turn of more than about 15°) marks it
        /// dirty again. Vertical tilt is dropped. rotation is read back from the transform, not
        /// from value, so callers must rotate the transform first, as FlipDirection and
        /// ApplyFortification do.
        /// </summary>
        public Vector3 Direction
        {
            get
            {
                return this.dir;
            }
            set
            {
                if (oldDir.x * value.x + oldDir.z * value.z < 0.966f)
                {
                    oldDir = value;
                    isColliderDirty = true;
                }
                isTransformDirty = true;
                this.dir = value;
                this.dir.y = 0f;
                this.rotation = transform.rotation.eulerAngles.y;
            }
        }

        /// <summary>
        /// Efficiency × hp × weapon damage per reload time (weapon base reload plus the skill
        /// reload), scaled by the firearms AI curve. For example, 0.5 × 1000 × 2 / 20 = 50 before
        /// the curve.
        /// </summary>
        public float FirePower
        {
            get
            {
                return this.efficiency * this.hp * this.weapon.damage / (this.weapon.baseReload + this.skillData.baseReload) * MonoBehaviourSingleton<UnitPreference>.instance.firearmsAIFirePowerDependency.Evaluate(this.actualData.firearms);
            }
        }

        /// <summary>
        /// Uses the cached melee field, which is refreshed in UpdateModifiersThreadSafe and by the
        /// Fortification setter.
        /// </summary>
        public float MeleePower
        {
            get
            {
                return this.melee * this.hp;
            }
        }

        /// <summary>
        /// Weighted melee power plus weighted fire power. Melee-only units skip the fire part.
        /// </summary>
        public float Strength
        {
            get
            {
                float num = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.strengthMeleePowerFactor * this.MeleePower;
                if (!this.isMeleeOnly)
                {
                    num += MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.strengthFirePowerFactor * this.FirePower;
                }
                return num;
            }
        }

        /// <summary>
        /// The getter reports the limbering flag. The setter starts or stops limbering.
        /// </summary>
        public bool IsLimbering
        {
            get
            {
                return this.flags[(int)EUnitState.Limbering];
            }
            set
            {
                // The setter compares against _isLimbering while the getter reports flags[(int)EUnitState.Limbering], so
                // the two can disagree for a time.
                if (this._isLimbering == value)
                {
                    return;
                }
                this._isLimbering = value;
                // Enabling on a player unit that is not moving first drops hold and goes idle.
                // Then the unit unloads, starts limbering and switches to running. Disabling
                // returns it to walking. Both directions restart limberingModifier.
                if (value)
                {
                    if (!this.IsUnderAIControl && !this.isInMove)
                    {
                        if (this.flags[(int)EUnitState.HoldingPosition])
                        {
                            this.CancelHoldFlag();
                            this.flags[(int)EUnitState.HoldingPosition] = false;
                        }
                        this.Idle();
                    }
                    this.reloadModifier.Unload();
                    this.view.StopAttackEffects();
                    this.regimentModifier.StartLimbering(false);
                    this.MovementMode = EMovementMode.Run;
                }
                else
                {
                    this.regimentModifier.StopLimbering();
                    this.MovementMode = EMovementMode.Walk;
                }
                this.limberingModifier.Start();
                this.enableLimbering = value;
            }
        }

        /// <summary>
        /// Moves onto a fortification and occupies it, then tells the planner. FillFortification
        /// runs twice: once with false inside ApplyFortification and once here with true.
        /// </summary>
        public void TakeFortification(Fortification f)
        {
            this.Position = f.Center;
            this.ApplyFortification(f);
            this.regimentModifier.FillFortification(true);
            Planner.instance.TakeFortification(f, this, true);
        }

        /// <summary>
        /// The transform rotation must be set before Direction, because the Direction setter reads
        /// rotation from the transform. The Fortification setter runs after the move and recomputes
        /// arc, cover and melee. Hold position is dropped only for player units that are not
        /// moving.
        /// </summary>
        public void ApplyFortification(Fortification f)
        {
            this.FortifyFlag();
            if (!this.IsUnderAIControl && !this.isInMove && this.flags[(int)EUnitState.HoldingPosition])
            {
                this.CancelHoldFlag();
                this.flags[(int)EUnitState.HoldingPosition] = false;
            }
            this.view.StopAttackEffects();
            this.transform.rotation = f.Rotation;
            this.Position = f.Center;
            this.Direction = f.Direction;
            this.Fortification = f;
            this.regimentModifier.FillFortification(false);
        }

        /// <summary>
        /// Write-only. On a change it updates the view's running arrow and raises
        /// OnMovementModeChanged.
        /// </summary>
        public EMovementMode MovementMode
        {
            set
            {
                if (this.movementMode == value)
                {
                    return;
                }
                this.movementMode = value;
                this.view.IsRunningArrow = (value == EMovementMode.Run);
                if (this.OnMovementModeChanged != null)
                {
                    this.OnMovementModeChanged(this.movementMode);
                }
            }
        }

        /// <summary>
        /// Passes the global target-switch tuning from UnitPreference into the main overload.
        /// </summary>
        public void UpdateTarget()
        {
            SpecialModifiersProperties specialModifiers = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers;
            this.UpdateTarget(specialModifiers.targetSwitchDistanceThreshold, specialModifiers.targetSwitchMinDistance, specialModifiers.targetSwitchDelay);
        }

        /// <summary>
        /// Picks this tick's target. A valid, visible, non-surrendered current target is kept
        /// unless the most visible enemy differs and three tests all pass: more than
        /// targetSwitchDelay has passed since the last switch, the enemy is closer than current
        /// distance × threshold, and it is farther than the minimum. For example, a target 400 away
        /// with a threshold of 0.7 gives way only to an enemy under 280 away and beyond the
        /// minimum. With no visible enemy the target is cleared.
        /// </summary>
        public void UpdateTarget(float targetSwitchDistanceThreshold, float targetSwitchMinDistance, float targetSwitchDelay)
        {
            UnitModel unitModel = this.target;
            // The current target is kept only while it is valid, spotted (flags[(int)EUnitState.VisibleToEnemy]) and not
            // surrendered (flags[(int)EUnitState.Surrendered]); otherwise a new one is chosen.
            if (unitModel != null && unitModel.IsValid && unitModel.flags[(int)EUnitState.VisibleToEnemy] && !unitModel.flags[(int)EUnitState.Surrendered])
            {
                // For a player-set target (flags[(int)EUnitState.TargetSetByUser]): if it was out of range when chosen it is
                // kept regardless. If it was in range, it is kept while it stays in both the
                // attack sector and the attack area, and dropped once it leaves either.
                if (this.flags[(int)EUnitState.TargetSetByUser])
                {
                    if (!this.targetInAttackRange)
                    {
                        return;
                    }
                    bool flag = this.InArea(this.target, ERange.InRangeAttackSector);
                    bool flag2 = this.InArea(this.target, ERange.InRangeAttackArea);
                    if (flag && flag2)
                    {
                        return;
                    }
                    // A player target chosen in range is dropped as soon as it leaves either the
                    // attack sector or the attack area, and automatic selection takes over.
                    UnityEngine.Debug.Log(this + " Lost Target " + unitModel);
                    unitModel = null;
                }
            }
            else
            {
                unitModel = null;
            }
            Neighbor mostVisibleEnemy = this.MostVisibleEnemy;
            if (mostVisibleEnemy != null)
            {
                UnitModel unit = mostVisibleEnemy.unit;
                if (unitModel == null)
                {
                    unitModel = unit;
                }
                else if (unitModel != mostVisibleEnemy.unit)
                {
                    // Distance is measured centre to centre on XZ. mostVisibleEnemy.dist is the
                    // neighbour's own distance value.
                    float num = this.Distance(unitModel);
                    if (RuntimeVars.time - this.lastTargetSwitchTime > targetSwitchDelay && mostVisibleEnemy.dist < num * targetSwitchDistanceThreshold && mostVisibleEnemy.dist > targetSwitchMinDistance)
                    {
                        unitModel = mostVisibleEnemy.unit;
                        // The switch time is stamped only when the target really changes, so the
                        // delay is measured from the last real switch.
                        if (this.target != unitModel)
                        {
                            this.lastTargetSwitchTime = RuntimeVars.time;
                        }
                    }
                }
            }
            else
            {
                unitModel = null;
            }
            if (this.Target != unitModel)
            {
                // Any change made here counts as automatic, so the user-target flag is cleared
                // before the Target setter runs.
                this.SetState(EUnitState.TargetSetByUser, false);
                this.Target = unitModel;
            }
        }

        /// <summary>
        /// Sets the target and marks it as user-chosen. It also records whether the target was in
        /// both the attack sector and the attack area at that moment, which later decides whether
        /// UpdateTarget may drop it. A null target leaves that record unchanged.
        /// </summary>
        public void SetPlayerTarget(UnitModel t)
        {
            this.Target = t;
            this.flags[(int)EUnitState.TargetSetByUser] = true;
            if (t != null)
            {
                bool flag = this.InArea(t, ERange.InRangeAttackSector);
                bool flag2 = this.InArea(t, ERange.InRangeAttackArea);
                this.targetInAttackRange = (flag && flag2);
            }
        }

        /// <summary>
        /// Keeps the targeting bookkeeping consistent. The old target's targetedCount falls and the
        /// new one's rises, but only for units that are not melee-only. Target highlight and arrow
        /// follow when exactly one player unit is selected.
        /// </summary>
        public UnitModel Target
        {
            get
            {
                return this.target;
            }
            set
            {
                if (this.target == value)
                {
                    return;
                }
                if (this.target != null)
                {
                    if (!this.isMeleeOnly)
                    {
                        this.target.targetedCount--;
                    }
                    if (this.side == RuntimeVars.playerSide)
                    {
                        this.target.Selected = false;
                    }
                    if (this.enableArrow && !this.flags[(int)EUnitState.IsFireAtMove])
                    {
                        this.CleanupArrow();
                    }
                }
                this.target = value;
                if (this.target != null)
                {
                    // A dead unit is refused with a logged error and the target stays null. The
                    // old target has already been released at this point.
                    if (!this.target.IsAlive)
                    {
                        UnityEngine.Debug.LogError(new Exception("Dead unit for target"));
                        this.target = null;
                        return;
                    }
                    if (!this.isMeleeOnly)
                    {
                        this.target.targetedCount++;
                    }
                    // Fire direction is aimed at the new target's current position.
                    this.UpdateFireDirection(this.target.Position);
                    if (MonoBehaviourSingleton<GameInputController>.instance.selectedUnits.Count == 1 && this.side == RuntimeVars.playerSide)
                    {
                        this.target.Selected = this.isSelected;
                        if (this.isSelected && (!this.enableArrow || !this.isAttackArrow) && !this.flags[(int)EUnitState.IsFireAtMove])
                        {
                            List<Vector2> points = new List<Vector2>
                            {
                                this.PositionV2,
                                this.target.PositionV2
                            };
                            this.SetArrowData(points, Vector3.zero, true, true, false);
                        }
                    }
                }
            }
        }

        public bool State(EUnitState state)
        {
            return this.flags[(int)state];
        }

        public void SetState(EUnitState state, bool value)
        {
            this.flags[(int)state] = value;
        }

        /// <summary>
        /// Maps the raw terrain or fortification cover from [0.001, 2] linearly onto [0, 1],
        /// clamping at both ends. A raw value of 1.0 gives 0.999 / 1.999 ≈ 0.4997.
        /// </summary>
        public float TerrainCover
        {
            get
            {
                float num = (this.fortification == null) ? this.currentTerrainModifier.cover : this.fortification.modifiers.cover;
                if (num <= 0.001f)
                {
                    return 0f;
                }
                if (num >= 2f)
                {
                    return 1f;
                }
                return (num - 0.001f) / 1.999f;
            }
        }

        /// <summary>
        /// Adds the skill cover bonus to terrain cover and clamps to [0, 1]. The result is cached
        /// in cover.
        /// </summary>
        private float CalcCover()
        {
            return Mathf.Clamp01(this.TerrainCover + this.skillData.cover);
        }

        /// <summary>
        /// Supply units have no melee. The weapon's melee damage is scaled by the fortification
        /// factor and the charge bonus is added. The total is then multiplied by the melee-skill
        /// curve, the fatigue and morale factors, the terrain penalty, and the degradation curve at
        /// hp over the entity's maximum creation hp. Retreat applies only its own modifier;
        /// otherwise charge and road column multipliers apply.
        /// </summary>
        private float Melee
        {
            get
            {
                if (kind == EUnitKind.Supply)
                {
                    return 0f;
                }
                float num = this.weapon.meleeDamage;
                if (this.fortification != null)
                {
                    num *= this.fortification.modifiers.meleeDamageFactor;
                }
                if (flags[(int)EUnitState.Charging])
                {
                    num += skillData.chargeDamage;
                }
                num = MonoBehaviourSingleton<UnitPreference>.instance.meleeDependency.Evaluate(actualData.melee) * num * fatigueModifier.Modifiers.melee * moraleModifier.ThresholdModifiers.melee * currentTerrainModifier.meleeDamagePenalty * entity.meleeDegradation.Evaluate(hp / Entity.createSettings.hp.max);
                if (flags[(int)EUnitState.Retreating])
                {
                    num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.retreatMeleeModifier;
                }
                else
                {
                    if (flags[(int)EUnitState.Charging])
                    {
                        num *= entProps.chargeMeleeModifier;
                    }
                    if (formation == EFormation.RoadColumn)
                    {
                        num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.roadColumnMeleeModifier;
                    }
                }
                return num;
            }
        }

        /// <summary>
        /// Actual efficiency divided by 10 and scaled by the fatigue and morale factors, so an
        /// efficiency of 50 starts from 5. Retreat takes priority over the road-column penalty, and
        /// only one of the two applies.
        /// </summary>
        private float Efficiency
        {
            get
            {
                float num = actualData.efficiency / 10f * fatigueModifier.Modifiers.efficiency * moraleModifier.ThresholdModifiers.efficiency;
                if (flags[(int)EUnitState.Retreating])
                {
                    num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.retreatEfficiencyModifier;
                }
                else if (formation == EFormation.RoadColumn)
                {
                    num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.roadColumnEfficiencyModifier;
                }
                return num;
            }
        }

        /// <summary>
        /// Base plus skill spotting, scaled by the efficiency curve and the altitude curve from the
        /// last terrain update, then by the battle's global multiplier when BattleLogic exists.
        /// </summary>
        private float SpottingRange
        {
            get
            {
                float num = (entity.spottingRange + skillData.spotting) * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.spottingEfficiencyMultiplier.Evaluate(actualData.efficiency) * MonoBehaviourSingleton<UnitPreference>.instance.altitudeSpottingDependency.Evaluate(altitude);
                if (BattleLogic.instance != null)
                {
                    num *= BattleLogic.instance.spottingRangeMultiplier;
                }
                return num;
            }
        }

        /// <summary>
        /// The terrain or fortification stealth factor times base plus skill stealth, scaled by the
        /// efficiency curve and a size curve at hp / 4000 clamped to [0, 1]. An hp of 2000 reads
        /// the curve at 0.5. Shooting recently applies shootStealthModifier.
        /// </summary>
        private float StealthRange
        {
            get
            {
                float num = (this.fortification == null) ? this.currentTerrainModifier.stealth : this.fortification.modifiers.stealth;
                num *= this.entity.stealthRange + this.skillData.stealth;
                num *= MonoBehaviourSingleton<UnitPreference>.instance.unitStat.stealthEfficiencyMultiplier.Evaluate(this.actualData.efficiency) * MonoBehaviourSingleton<UnitPreference>.instance.stealthSizeDependency.Evaluate(Mathf.Clamp01(this.hp / 4000f));
                if (this.IsReducedStealth)
                {
                    num *= this.entProps.shootStealthModifier;
                }
                return num;
            }
        }

        /// <summary>
        /// Base damage is scaled by the firearms curve, then the skill bonus for the current shot
        /// type is added, and shell and canister apply their multipliers after that. Any other
        /// shootType throws.
        /// </summary>
        public float ProjectileDamage
        {
            get
            {
                float num = this.weapon.damage * MonoBehaviourSingleton<UnitPreference>.instance.firearmsDamageDependency.Evaluate(this.actualData.firearms);
                switch (this.shootType)
                {
                    case EShootType.SolidShot:
                        num += this.skillData.solidDamage;
                        break;
                    case EShootType.Shell:
                        num += this.skillData.shellDamage;
                        num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.shellProjectileDamageModifier;
                        break;
                    case EShootType.Canister:
                        num += this.skillData.canisterDamage;
                        num *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.canisterProjectileDamageModifier;
                        break;
                    default:
                        throw new Exception("Unknown shootType: " + this.shootType);
                }
                return num;
            }
        }

        /// <summary>
        /// Swaps the two FrameData objects so no allocation is needed each frame. The new current
        /// frame is cleared, and lastFrameData keeps the previous frame's total.
        /// </summary>
        public void StartFrame()
        {
            FrameData frameData = this.lastFrameData;
            this.lastFrameData = this.currentFrameData;
            this.currentFrameData = frameData;
            this.currentFrameData.Clear();
        }

        /// <summary>
        /// Applies damage only when something was gathered this frame, so officer checks and death
        /// animation run only on frames with hits.
        /// </summary>
        public void ApplyFrame()
        {
            if (this.currentFrameData.damage <= 0f)
            {
                return;
            }
            this.ApplyDamage();
        }

        /// <summary>
        /// Adds one hit to this frame's total. Fortification resistance depends on side and attack
        /// type, and ranged damage also goes to the fortification itself. The amount is capped so
        /// the frame total never exceeds current hp: with hp 100, 90 already gathered and a hit of
        /// 20, only 10 counts. The kept amount is logged per side and type and credited to the
        /// attacker, raising its efficiency and, for melee, its melee progress.
        /// </summary>
        public virtual void DoDamage(float d, EAttackSide attackSide, EAttackType attackType, UnitModel attacker)
        {
            if (this.fortification != null)
            {
                if (attackType == EAttackType.Melee)
                {
                    float value = this.fortification.modifiers.frontMeleeDamageResistance;
                    switch (attackSide)
                    {
                        case EAttackSide.AttackedInFlankLeft:
                        case EAttackSide.AttackedInFlankRight:
                            value = this.fortification.modifiers.flankMeleeDamageResistance;
                            break;
                        case EAttackSide.AttackedInRear:
                            value = this.fortification.modifiers.rearMeleeDamageResistance;
                            break;
                    }
                    // Only ranged damage is passed on to the fortification. Melee damage is
                    // reduced but the fortification takes none.
                    d *= value;
                }
                else
                {
                    float value2 = this.fortification.modifiers.frontDamageResistance;
                    switch (attackSide)
                    {
                        case EAttackSide.AttackedInFlankLeft:
                        case EAttackSide.AttackedInFlankRight:
                            value2 = this.fortification.modifiers.flankDamageResistance;
                            break;
                        case EAttackSide.AttackedInRear:
                            value2 = this.fortification.modifiers.rearDamageResistance;
                            break;
                    }
                    d *= value2;
                    this.fortification.DoDamage(d, attackSide, attackType, attacker);
                }
            }
            if (this.currentFrameData.damage + d > this.hp)
            {
                d = this.hp - this.currentFrameData.damage;
            }
            float[,] array = this.damagePerAttackSide;
            int num = (int)attackSide;
            array[num, (int)attackType] += d;
            this.currentFrameData.damage += d;
            attacker.totalInflictedDamage += d;
            // Progress grows with damage divided by killsPerEffectivity, scaled by the progress
            // curve at the current value and by 1 plus experience. Higher values progress more
            // slowly only if the curve falls.
            attacker.currentData.efficiency += d / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.killsPerEffectivity * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(attacker.currentData.efficiency) * (1f + attacker.skillData.experience);
            if (attackType == EAttackType.Melee)
            {
                attacker.currentData.melee += d / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.killsPerMelee * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(attacker.currentData.melee) * (1f + attacker.skillData.experience);
            }
        }

        /// <summary>
        /// Collateral hits use the same hp cap but go into row 4 of the damage table. They skip
        /// fortification resistance and training progress, and the attacker is credited only when
        /// it is on the other side.
        /// </summary>
        public virtual void DoCollateralDamage(float d, UnitModel attacker, EAttackType attackType)
        {
            if (this.currentFrameData.damage + d > this.hp)
            {
                d = this.hp - this.currentFrameData.damage;
            }
            float[,] array = this.damagePerAttackSide;
            int num = 4;
            int num2 = (int)attackType;
            array[num, num2] += d;
            this.currentFrameData.damage += d;
            if (this.side != attacker.side)
            {
                attacker.totalInflictedDamage += d;
            }
        }

        /// <summary>
        /// Marks the officer dead, posts a localized notice with the rank and name filled in for
        /// the player's side, and recalculates skills so ApplySkills sees the loss. Shown panels
        /// refresh only when the unit is selected.
        /// </summary>
        public virtual void KillOfficer()
        {
            this.officer.dead = true;
            if (this.side == RuntimeVars.playerSide)
            {
                string str = ScriptLocalization.Get("Battle/Message/OfficerKilled").Replace("{[RANK]}", this.officer.RankName).Replace("{[OFFICER_NAME]}", this.officer.OfficerName);
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.AddNotification(this.side, str, this.PositionV2, "OfficerKilled");
                if (AdvicerManager.instance != null)
                {
                    AdvicerManager.instance.PostAdvice("officer", transform, this.side);
                }
            }
            this.RecalcSkills();
            if (MonoBehaviourSingleton<GameInputController>.instance.IsSelectedByPlayer(this))
            {
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.UpdateContent();
            }
        }

        /// <summary>
        /// Same flow as KillOfficer but marks the officer wounded. ApplySkills treats wounded and
        /// dead the same way.
        /// </summary>
        public virtual void WoundOfficer()
        {
            this.officer.wounded = true;
            if (this.side == RuntimeVars.playerSide)
            {
                string str = ScriptLocalization.Get("Battle/Message/OfficerWounded").Replace("{[RANK]}", this.officer.RankName).Replace("{[OFFICER_NAME]}", this.officer.OfficerName);
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.AddNotification(this.side, str, this.PositionV2, "OfficerWounded");
                if (AdvicerManager.instance != null)
                {
                    AdvicerManager.instance.PostAdvice("officer", transform, this.side);
                }
            }
            this.RecalcSkills();
            if (MonoBehaviourSingleton<GameInputController>.instance.IsSelectedByPlayer(this))
            {
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.UpdateContent();
            }
        }

        /// <summary>
        /// Rolls for officer damage only when this frame's losses cross a multiple of
        /// lossesPerOfficerDieCheck of maxHP. With maxHP 1000, hp 850, a step of 0.1 and 60
        /// incoming damage, the loss bucket goes from 1 (150) to 2 (210), so a roll happens. It
        /// must run before hp is reduced, which ApplyDamage ensures.
        /// </summary>
        public virtual void ApplyOfficerDamage()
        {
            if (this.officer == null || this.officer.dead || this.officer.wounded)
            {
                return;
            }
            if ((int)((this.maxHP - this.hp) / this.maxHP / MonoBehaviourSingleton<UnitPreference>.instance.lossesPerOfficerDieCheck) != (int)((this.maxHP - this.hp + this.currentFrameData.damage) / this.maxHP / MonoBehaviourSingleton<UnitPreference>.instance.lossesPerOfficerDieCheck) && UnityEngine.Random.value < MonoBehaviourSingleton<UnitPreference>.instance.officerDamagedProbability)
            {
                if (UnityEngine.Random.value < MonoBehaviourSingleton<UnitPreference>.instance.officerKilledProbability)
                {
                    this.KillOfficer();
                    return;
                }
                this.WoundOfficer();
            }
        }

        /// <summary>
        /// Officer check, then HP loss through the setter so IntHP and its event update. The death
        /// animation gets the damage table and the dot count the view curve gives at the new hp,
        /// and a unit at 0 hp or below is killed at once.
        /// </summary>
        public virtual void ApplyDamage()
        {
            this.ApplyOfficerDamage();
            this.HP = this.hp - this.currentFrameData.damage;
            this.regimentModifier.StartDeathAnimation(this.damagePerAttackSide, Mathf.RoundToInt(this.entity.viewDependency.Evaluate(this.hp)));
            if (this.hp <= 0f)
            {
                MonoBehaviourSingleton<UnitManager>.instance.KillUnitImmediate(this);
            }
        }

        /// <summary>
        /// Decides the unit's overriding reaction each tick, in priority order: shutter, a
        /// requested surrender roll, forced surrender, retreat, then wavering fallback. Each of the
        /// first four returns once taken. Wavering fallback does not return, so ammo, fatigue and
        /// skirmish checks still follow it.
        /// </summary>
        public virtual void CheckGlobalActions()
        {
            if (this.flags[(int)EUnitState.Shutter])
            {
                return;
            }
            // Shutter triggers when the hp ratio and morale are both at or below the entity's
            // shutter limits, or when the hp ratio alone reaches mandatoryShutterHP. Generals,
            // supply and surrendered units never shutter.
            if (this.kind != EUnitKind.General && this.kind != EUnitKind.Supply && !this.flags[(int)EUnitState.Surrendered] && ((this.hp / this.maxHP <= this.entity.shutterHP && this.morale <= this.entity.shutterMorale) || this.hp / this.maxHP <= this.entity.mandatoryShutterHP))
            {
                this.Shutter();
                return;
            }
            if (this.isAskedToSurrender)
            {
                this.isAskedToSurrender = false;
                // Contributions from morale and casualties are added on top of what AskToSurrender
                // has already added since the last reset.
                this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderBaseMoraleProbability.Evaluate(this.morale);
                this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderCasualtiesProbability.Evaluate(this.hp / this.maxHP);
                Neighbor[] array = this.EnemiesInArea(ERange.InThreatArea, true);
                float num = 0f;
                int num2 = -1;
                // Walks the null-ended pool from index -1 with a pre-increment and sums the hp of
                // enemies that are not retreating.
                while (array[++num2] != null)
                {
                    if (!array[num2].unit.flags[(int)EUnitState.Retreating])
                    {
                        num += array[num2].unit.hp;
                    }
                }
                // This query overwrites the pool. The enemy sum is already complete, so nothing is
                // lost. The friendly total starts from this unit's own hp.
                Neighbor[] array2 = this.AlliesInArea(ERange.InThreatArea);
                float num3 = this.hp;
                num2 = -1;
                while (array2[++num2] != null)
                {
                    if (!array2[num2].unit.flags[(int)EUnitState.Retreating])
                    {
                        num3 += array2[num2].unit.hp;
                    }
                }
                // The curve is read at friendly hp over enemy hp, so 1500 friendly against 3000
                // enemy reads it at 0.5.
                this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderEnemiesHPProbability.Evaluate(num3 / num);
                float num4 = MonoBehaviourSingleton<UnitManager>.instance.EnemySectorCoverage(this, this.spottingRange, MonoBehaviourSingleton<UnitPreference>.instance.surrenderMaxGapThreshold);
                // Enemy coverage is returned in degrees and normalised by 360, so 180° of
                // encirclement reads the curve at 0.5.
                this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderSectorCoverageFactor.Evaluate(num4 / 360f);
                this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderAmmoProbability.Evaluate(this.ammunitionCurrentCost / this.ammunitionTotalCost);
                if (this.officer != null && this.officer.dead)
                {
                    this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderDeadOfficerProbability;
                }
                float value = UnityEngine.Random.value;
                // One roll against the total. A probability of 1 or more always surrenders.
                if (value < this.surrenderProbability)
                {
                    this.Surrender();
                    return;
                }
            }
            // Supply units and captured units surrender when CheckForcesSurrender reports only
            // enemies in melee contact. For an already-captured unit this flips it back, since
            // Surrender toggles side and flag.
            if ((this.kind == EUnitKind.Supply || this.flags[(int)EUnitState.Surrendered]) && this.CheckForcesSurrender())
            {
                this.Surrender();
                return;
            }
            // Retreat needs morale at or below the lower bound retreatMorale.x and the retreat
            // ability.
            if (!this.flags[(int)EUnitState.Surrendered] && this.morale <= this.entity.retreatMorale.x && this.abilProps.retreat && !this.flags[(int)EUnitState.Retreating])
            {
                this.Retreat();
                return;
            }
            if (!this.flags[(int)EUnitState.Retreating] && !this.flags[(int)EUnitState.WaveringFallback] && this.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering && this.HasUnitsInArea(ERange.InFallbackArea, true) && this.kind != EUnitKind.General && this.kind != EUnitKind.Supply)
            {
                // Player units are locked out of control while wavering. AI units stay unlocked.
                this.Locked = (this.side == RuntimeVars.playerSide);
                this.HideHighlights();
                Planner.instance.WaveringFallback(this);
            }
            // Ammo and exhaustion notices are for player units only, and each is throttled by its
            // own next-show time.
            if (!this.IsUnderAIControl)
            {
                if (this.ammunitionCurrentCost <= 0f)
                {
                    if (this.nextTimeToShowEmpty < RuntimeVars.realtimeSinceStartup)
                    {
                        this.SendBattleHudMessage("ShowEmptyAmmoNotification");
                        this.nextTimeToShowEmpty = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.supplyEmptyDelay;
                    }
                }
                else if (this.ammunitionCurrentCost / this.ammunitionTotalCost <= MonoBehaviourSingleton<UnitPreference>.instance.supplyLowAmmoThreshold && this.nextTimeToShowLowAmmo < RuntimeVars.realtimeSinceStartup)
                {
                    this.SendBattleHudMessage("ShowLowAmmoNotification");
                    this.nextTimeToShowLowAmmo = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.supplyLowAmmoDelay;
                }
            }
            if (this.condition <= MonoBehaviourSingleton<UnitPreference>.instance.chaseFatigueThreshold && !this.IsUnderAIControl && this.nextTimeToShowExhausted < RuntimeVars.realtimeSinceStartup)
            {
                this.SendBattleHudMessage("ShowExhaustedNotification");
                this.nextTimeToShowExhausted = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.exhaustedDelay;
            }
            // An idle unit not holding position asks the planner for a skirmish move when
            // NeedSkirmishAction is true.
            if (this.flags[(int)EUnitState.Idle] && this.NeedSkirmishAction && !this.flags[(int)EUnitState.HoldingPosition])
            {
                Planner.instance.Skirmish(this);
            }
        }

        /// <summary>
        /// True only after haltTime has passed, while this unit is targeted, can skirmish, is
        /// spotted, and has enemies in its threat area.
        /// </summary>
        public bool NeedSkirmishAction
        {
            get
            {
                return this.haltTime < RuntimeVars.realtimeSinceStartup && this.targetedCount > 0 && this.abilProps.skirmish && this.flags[(int)EUnitState.VisibleToEnemy] && this.HasUnitsInArea(ERange.InThreatArea, true);
            }
        }

        /// <summary>
        /// Turns the transform to face backwards and flips the regiment, then sets Direction from
        /// the new transform.forward so rotation and collider state follow.
        /// </summary>
        public void FlipDirection()
        {
            this.transform.rotation = Quaternion.LookRotation(-this.dir);
            this.regimentModifier.FlipDirection();
            this.Direction = this.transform.forward;
        }

        public void StopAttackEffects()
        {
            this.view.StopAttackEffects();
        }

        /// <summary>
        /// Starts the shot visuals, lowers stealth for reducedStealthDelay, and makes the shot-at
        /// unit the target.
        /// </summary>
        public void PlayShootingEffects(float dist, float duration, UnitModel targetUnit, float friendlyFireModifier)
        {
            this.view.SetupAttackEffects(dist, duration, targetUnit, friendlyFireModifier);
            this.reducedStealthTime = RuntimeVars.time + this.entProps.reducedStealthDelay;
            this.Target = targetUnit;
        }

        /// <summary>
        /// Reduces the XZ direction to the target to the regiment's rotation index, which is kept
        /// in shootDirection.
        /// </summary>
        public void UpdateFireDirection(Vector3 targetPosition)
        {
            Vector2 vector = Extensions.ConvertPos(targetPosition - this.position).normalized;
            this.shootDirection = GOAP.Modifier.Regiment.CalcRotationIndex(vector.x, vector.y);
        }

        /// <summary>
        /// Fits the move-completion callback signature. It hides the arrow whether the move
        /// finished or was cancelled.
        /// </summary>
        public void OnMoveCompleted(UnitModel unit, bool isCanceled)
        {
            this.CleanupArrow();
        }

        /// <summary>
        /// Records the arrow as shown, and whether it is an attack arrow, before handing the data
        /// to the view. passedDist restarts at 0.
        /// </summary>
        public void SetArrowData(List<Vector2> points, Vector2 offset = default, bool autoFadeout = true, bool isAttack = false, bool interpolate = false)
        {
            this.enableArrow = true;
            this.isAttackArrow = isAttack;
            this.view.SetArrowData(points, offset, autoFadeout, isAttack, this.movementMode == EMovementMode.Run, interpolate);
            this.passedDist = 0f;
        }

        /// <summary>
        /// Ends a move arrow. If an attack arrow with a target is showing, it is redrawn between
        /// the two rectangle centres instead of fading. If no arrow is showing but a target exists,
        /// a new attack arrow is created. With neither, nothing happens.
        /// </summary>
        public void FadeoutArrow()
        {
            if (this.flags[(int)EUnitState.Retreating])
            {
                UnityEngine.Debug.Log(string.Concat(new object[]
                {
                    "<color=red> FadeoutArrow for retreated unit </color> ",
                    this,
                    " / morale = ",
                    this.morale,
                    " / ammunitio = ",
                    this.ammunitionCurrentCost,
                    " / surrendered = ",
                    this.flags[(int)EUnitState.Surrendered]
                }));
            }
            if (this.enableArrow)
            {
                if (this.isAttackArrow && this.target != null)
                {
                    List<Vector2> points = new List<Vector2>(2)
                    {
                        this.rect.center,
                        this.target.rect.center
                    };
                    this.view.SetArrowData(points, Vector2.zero, true, true, this.movementMode == EMovementMode.Run, false);
                    this.passedDist = 0f;
                    return;
                }
                this.view.FadeoutArrow();
                return;
            }
            else
            {
                if (this.target != null)
                {
                    List<Vector2> points2 = new List<Vector2>(2)
                    {
                        this.rect.center,
                        this.target.rect.center
                    };
                    this.SetArrowData(points2, Vector2.zero, true, true, false);
                }
                return;
            }
        }

        /// <summary>
        /// Hides the arrow and resets the arrow state that FadeoutArrow and the Target setter
        /// check.
        /// </summary>
        public void CleanupArrow()
        {
            this.view.HideArrow();
            this.passedDist = 0f;
            this.enableArrow = false;
        }

        /// <summary>
        /// Ignored when the value is unchanged or the unit is not viewable, so hidden enemies
        /// cannot be selected. Selecting a dead unit logs an error and leaves it unselected.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (this.isSelected == value || !this.isViewEnabled)
                {
                    return;
                }
                this.isSelected = value;
                if (this.isSelected)
                {
                    if (!this.IsAlive)
                    {
                        UnityEngine.Debug.LogError("Select dead unit");
                        this.isSelected = false;
                        return;
                    }
                    // A wavering unit (flags[(int)EUnitState.WaveringFallback]) is selectable but shows no highlights.
                    if (this.flags[(int)EUnitState.WaveringFallback])
                    {
                        this.HideHighlights();
                    }
                    else
                    {
                        // Selecting shows the AI frontline or, failing that, the attack objective.
                        // A single selected player unit also highlights its target and draws the
                        // attack arrow.
                        if (this.aiData != null)
                        {
                            if (this.aiData.defenseFrontline != null)
                            {
                                this.aiData.defenseFrontline.ShowLine();
                            }
                            else if (this.aiData.attackObjective != null)
                            {
                                this.aiData.attackObjective.Enable = true;
                            }
                        }
                        this.view.selectTime = RuntimeVars.realtimeSinceStartup;
                        if (this.target != null && MonoBehaviourSingleton<GameInputController>.instance.selectedUnits.Count == 1 && this.side == RuntimeVars.playerSide)
                        {
                            this.target.Selected = this.isSelected;
                            if (!this.enableArrow || !this.isAttackArrow)
                            {
                                List<Vector2> points = new List<Vector2>
                                {
                                    this.PositionV2,
                                    this.target.PositionV2
                                };
                                this.SetArrowData(points, Vector3.zero, true, true, false);
                            }
                        }
                    }
                }
                else
                {
                    this.HideHighlights();
                }
                // The HUD rescales on every real change of selection.
                if (this.hud != null)
                {
                    this.hud.RefreshScale();
                }
            }
        }

        /// <summary>
        /// Undoes what selection showed: the AI frontline and objective, the arrow, and the
        /// highlight on a player unit's target.
        /// </summary>
        private void HideHighlights()
        {
            if (this.aiData != null)
            {
                if (this.aiData.defenseFrontline != null)
                {
                    this.aiData.defenseFrontline.HideLine();
                }
                if (this.aiData.attackObjective != null)
                {
                    this.aiData.attackObjective.Enable = false;
                }
            }
            this.view.HideArrow();
            if (this.target != null && this.side == RuntimeVars.playerSide)
            {
                this.target.Selected = false;
            }
        }

        /// <summary>
        /// Also requires the charge modifier to be enabled. IsChargeAvailableUI below skips that
        /// check so the UI can show a charge that is still recharging.
        /// </summary>
        public bool IsChargeAvailable(UnitModel t)
        {
            return this.chargeModifier.IsEnabled && (this.morale >= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.minMoraleForChargeThreshold || t.kind == EUnitKind.Supply) && t.IsValid && !this.IsBlocked(t);
        }

        public bool IsChargeAvailableUI(UnitModel t)
        {
            return (this.morale >= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.minMoraleForChargeThreshold || t.kind == EUnitKind.Supply) && t.IsValid && !this.IsBlocked(t);
        }

        public void StartCharging()
        {
            this.chargeModifier.Start();
        }

        public void CancelCharging()
        {
            this.chargeModifier.Cancel();
        }

        public float ChargeRechargeProgress()
        {
            return this.chargeModifier.Recharge;
        }

        /// <summary>
        /// The terrain manager fills the LOS grids and their count and returns the altitude.
        /// Stealth is refreshed because it depends on terrain.
        /// </summary>
        private void UpdateTerrainModifiers()
        {
            this.altitude = MonoBehaviourSingleton<TerrainModifiersManager>.instance.UpdateModifiersInterpolated(this, this.losGrids, out this.losGridsCount);
            this.stealthRange = this.StealthRange;
        }

        /// <summary>
        /// Scales reload speed by state, checked in this order: artillery in melee and limbered or
        /// limbering units stop; melee slows by the share of dots in melee (10 alive and 4 fighting
        /// give 0.6); retreat and charge stop; fallback and skirmish use their own modifiers;
        /// moving uses the entity's moving multiplier. Because melee is checked before retreat, a
        /// retreating unit in melee still reloads partially.
        /// </summary>
        private float ReloadTimeFactor
        {
            get
            {
                if (this.kind == EUnitKind.Artillery && this.flags[(int)EUnitState.MeleeCombat])
                {
                    return 0f;
                }
                if (this.flags[(int)EUnitState.Limbered] || this.flags[(int)EUnitState.Limbering])
                {
                    return 0f;
                }
                if (this.flags[(int)EUnitState.MeleeCombat])
                {
                    return 1f - (float)this.meleeDotsCount / (float)this.aliveDots;
                }
                if (this.flags[(int)EUnitState.Retreating] || this.flags[(int)EUnitState.Charging])
                {
                    return 0f;
                }
                if (this.flags[(int)EUnitState.Fallback] || this.flags[(int)EUnitState.Skirmish])
                {
                    if (this.kind != EUnitKind.Artillery)
                    {
                        return MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fallBackReloadSpeedModifier;
                    }
                    return MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fallBackArtilleryReloadSpeedModifier;
                }
                else
                {
                    if (this.IsMoving)
                    {
                        return this.entProps.moveReloadMultiplier;
                    }
                    return 1f;
                }
            }
        }

        public void StartAiming()
        {
            this.aimingModifier.Start();
        }

        public void StopAiming()
        {
            this.isAiming = false;
            this.flags[(int)EUnitState.Aimed] = false;
            this.flags[(int)EUnitState.Aiming] = false;
        }

        /// <summary>
        /// Running artillery does not start a reload, though attack effects still stop.
        /// </summary>
        public void StartReload(float progress)
        {
            if (this.kind != EUnitKind.Artillery || this.movementMode != EMovementMode.Run)
            {
                this.reloadModifier.Start(progress, this.efficiency);
            }
            this.view.StopAttackEffects();
        }

        /// <summary>
        /// Returns the highest-priority active state for sound, from retreat down to shutter. It
        /// returns MaxSize when none of these flags is set.
        /// </summary>
        public EUnitState GetMajorUnitStateToPlaySound()
        {
            if (this.flags[(int)EUnitState.Retreating])
            {
                return EUnitState.Retreating;
            }
            if (this.flags[(int)EUnitState.Fallback])
            {
                return EUnitState.Fallback;
            }
            if (this.flags[(int)EUnitState.MeleeCombat])
            {
                return EUnitState.MeleeCombat;
            }
            if (this.flags[(int)EUnitState.Charging])
            {
                return EUnitState.Charging;
            }
            if (this.flags[(int)EUnitState.Running])
            {
                return EUnitState.Running;
            }
            if (this.flags[(int)EUnitState.Walking])
            {
                return EUnitState.Walking;
            }
            if (this.flags[(int)EUnitState.Reloading])
            {
                return EUnitState.Reloading;
            }
            if (this.flags[(int)EUnitState.TurnOnPlace])
            {
                return EUnitState.TurnOnPlace;
            }
            if (this.flags[(int)EUnitState.Idle])
            {
                return EUnitState.Idle;
            }
            if (this.flags[(int)EUnitState.Shutter])
            {
                return EUnitState.Shutter;
            }
            return EUnitState.MaxSize;
        }

        /// <summary>
        /// Dot sprites are updated only when dots are rendered. Highlights update when selected or
        /// when unit shadows are on.
        /// </summary>
        public virtual void UpdateSprites()
        {
            if (this.view.RenderDots)
            {
                this.view.UpdateSprites(this.losGrids, this.losGridsCount);
            }
            if (this.isSelected || SavedConfigManager.currentOptions.unitShadows)
            {
                this.view.UpdateHighlights(this.isSelected);
            }
        }

        /// <summary>
        /// Shows the caption once the share of visible dots exceeds the threshold. When fortified,
        /// the denominator is capped at the number of placeholders: 30 alive dots, 20 placeholders
        /// and 10 visible give 0.5.
        /// </summary>
        public virtual void UpdateHUD()
        {
            if (this.hud != null)
            {
                int b = (!(this.fortification == null)) ? Mathf.Min(this.aliveDots, this.fortification.placeholders.Length) : this.aliveDots;
                if (MonoBehaviourSingleton<UnitPreference>.instance.captionsVisibilityThreshold < (float)this.view.amountOfVisible / (float)b)
                {
                    this.hud.Show();
                    return;
                }
                this.hud.Hide();
            }
        }

        public virtual void UpdateAiMarker()
        {
            if (this.hud != null)
            {
                this.hud.UpdateAiMarker();
            }
        }

        public void InitHudPosition()
        {
            if (this.hud != null)
            {
                this.hud.InitPosition();
            }
        }

        /// <summary>
        /// The per-tick update of modifiers and derived values. Generals and supply skip fatigue,
        /// charge, reload and morale. Reload advances only when the Reloaded flag is clear, and
        /// with no ammo its factor is multiplied by noAmmoReloadMultiplier. The optional limbering
        /// and dismount modifiers run only if present.
        /// </summary>
        public void UpdateModifiersThreadSafe(float dt)
        {
            if (this.kind != EUnitKind.General && this.kind != EUnitKind.Supply)
            {
                this.fatigueModifier.Update(dt);
                this.chargeModifier.Update(dt);
            }
            this.UpdateTerrainModifiers();
            if (this.kind != EUnitKind.General && this.kind != EUnitKind.Supply && !this.flags[(int)EUnitState.Reloaded])
            {
                // Reload advances only while flags[(int)EUnitState.Reloaded] is clear; the constructor sets it. General
                // and supply units never reload.
                float num = this.ReloadTimeFactor;
                if (this.ammunitionCurrentCost <= 0f)
                {
                    num *= Config.gameSettings.unitSettings.shared.noAmmoReloadMultiplier;
                }
                this.reloadModifier.Update(dt, num);
            }
            if (this.aimingModifier != null)
            {
                this.aimingModifier.Update(dt);
            }
            if (this.limberingModifier != null)
            {
                this.limberingModifier.Update(dt);
            }
            if (this.cavalryDismounting != null)
            {
                this.cavalryDismounting.Update(dt);
            }
            if (this.kind != EUnitKind.General && this.kind != EUnitKind.Supply && this.moraleModifier.Update(dt))
            {
                // Morale threshold factors are pushed to the regiment only when the morale
                // modifier reports a change.
                this.regimentModifier.moraleModifiers = this.moraleModifier.ThresholdModifiers;
            }
            Vector3 vector = this.position;
            // Dots move toward their slots by dt × maxSpeed × spriteSpeedMultiplier.
            this.regimentModifier.UpdatePositions(vector, this.dir, dt * this.maxSpeed * MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.spriteSpeedMultiplier);
            this.rect.GetCenter(ref this.bboxCenter);
            this.bboxCenter.y = vector.y;
            // arcRange keeps the unscaled effective range used for drawing. effectiveRange is then
            // scaled by rangeScale, which shrinks while moving.
            this.arcRange = (this.effectiveRange = this.CalcEffectiveRange());
            this.effectiveRange *= this.rangeScale;
            this.responseRange = this.entProps.rangeSettings.responseRange;
            // Below 150, attack response is based on the response range. Otherwise it is based on
            // effective range, so 300 with a modifier of 1.5 gives 450.
            if (this.effectiveRange < 150f)
            {
                this.attackResponseRange = this.responseRange * this.entProps.rangeSettings.attackResponseRangeModifier;
            }
            else
            {
                this.attackResponseRange = this.effectiveRange * this.entProps.rangeSettings.attackResponseRangeModifier;
            }
            this.aiRange = this.effectiveRange * this.entProps.rangeSettings.aiRangeModifier;
            this.melee = this.Melee;
            this.efficiency = this.Efficiency;
            this.cover = this.CalcCover();
            // Runs after the derived values are computed. It posts and clears this tick's damage
            // notices and zeroes surrenderProbability.
            this.ResetAccumulatedDamage();
            this.massCenter.x = 0f;
            this.massCenter.y = vector.y;
            this.massCenter.z = 0f;
            // The mass centre is the mean of alive dot positions, with dot y mapped to world z and
            // height taken from the unit position. With no alive dots it stays at (0, y, 0).
            if (this.aliveDots > 0)
            {
                for (int i = 0; i < this.aliveDots; i++)
                {
                    this.massCenter.x = this.massCenter.x + this.dots[i].pos.x;
                    this.massCenter.z = this.massCenter.z + this.dots[i].pos.y;
                }
                this.massCenter.x = this.massCenter.x / (float)this.aliveDots;
                this.massCenter.z = this.massCenter.z / (float)this.aliveDots;
            }
        }

        /// <summary>
        /// Weapon range plus the skill bonus, scaled by the firearms range curve.
        /// </summary>
        private float CalcEffectiveRange()
        {
            return (this.weapon.effectiveRange + this.skillData.effectiveRange) * MonoBehaviourSingleton<UnitPreference>.instance.firearmsRangeDependency.Evaluate(this.actualData.firearms);
        }

        /// <summary>
        /// Morale experience grows with elapsed level time, scaled by the progress curve and
        /// experience. Skills are then recalculated so actualData follows.
        /// </summary>
        public virtual void UpdateStat(float dLevelTime)
        {
            this.currentData.morale += dLevelTime / MonoBehaviourSingleton<UnitPreference>.instance.unitStat.timePerMorale * MonoBehaviourSingleton<UnitPreference>.instance.unitStat.progressMultiplier.Evaluate(this.currentData.morale) * (1f + this.skillData.experience);
            this.RecalcSkills();
        }

        /// <summary>
        /// Recomputed at most every 10 s of game time and cached in between.
        /// </summary>
        public Vector3 EvasionDir
        {
            get
            {
                if (this.lastEvasionDirUpdate <= RuntimeVars.time)
                {
                    this.evasionDir = UnitUtil.EvasionDir(this, this.sortedAngles);
                    this.lastEvasionDirUpdate = RuntimeVars.time + 10f;
                }
                return this.evasionDir;
            }
        }

        /// <summary>
        /// Looks for an escape direction: a 400-unit ray with no enemies on it that ends in bounds
        /// on walkable navmesh with no navmesh hit on the way. It first rechecks the cached
        /// direction and drops it if any test fails. A full scan then runs only if no direction is
        /// cached and either the unit was not surrounded or the 10 s timer has expired. The first
        /// clear direction found is cached.
        /// </summary>
        public bool IsSurrounded
        {
            get
            {
                Vector3 b = this.position;
                b.y = 0f;
                int num = NavMeshArea.UnitAreaMask;
                // Border navmesh areas count as walkable only while flags[(int)EUnitState.CanCrossBorder] is set.
                if (this.flags[(int)EUnitState.CanCrossBorder])
                {
                    num |= NavMeshArea.BorderMask;
                }
                MathHelper.RotationTransform[] detailedRotations = MathHelper.DetailedRotations;
                Vector3 zero = Vector3.zero;
                Vector3 dir = this.dir;
                if (this.lastRotationIndex >= 0)
                {
                    MathHelper.RotationTransform rotationTransform = detailedRotations[this.lastRotationIndex];
                    dir.x = rotationTransform.cos;
                    dir.z = rotationTransform.sin;
                    if (MonoBehaviourSingleton<UnitManager>.instance.HasEnemiesOnPath(this, dir, 400f, this.rect.size.x * MonoBehaviourSingleton<UnitPreference>.instance.surroundedRaycastWidthMultiplyer, null, true))
                    {
                        this.lastRotationIndex = -1;
                    }
                    else
                    {
                        zero.x = b.x + dir.x * 400f;
                        zero.z = b.z + dir.z * 400f;
                        if (!MonoBehaviourSingleton<TerrainModifiersManager>.instance.InBounds(zero.x, zero.z, 0f))
                        {
                            this.lastRotationIndex = -1;
                        }
                        if (!TerrainController.instance.IsWalkable(zero.x, zero.z, num))
                        {
                            this.lastRotationIndex = -1;
                        }
                        NavMeshHit hit;
                        if (TerrainController.instance.Raycast(b, zero, out hit, num))
                        {
                            this.lastRotationIndex = -1;
                        }
                    }
                }
                if (this.lastRotationIndex < 0 && (!this.isSurrounded || this.lastSurroundedTimeUpdate <= RuntimeVars.time))
                {
                    this.lastSurroundedTimeUpdate = RuntimeVars.time + 10f;
                    for (int i = 0; i < detailedRotations.Length; i++)
                    {
                        MathHelper.RotationTransform rotationTransform2 = detailedRotations[i];
                        dir.x = rotationTransform2.cos;
                        dir.z = rotationTransform2.sin;
                        if (!MonoBehaviourSingleton<UnitManager>.instance.HasEnemiesOnPath(this, dir, 400f, this.rect.size.x * MonoBehaviourSingleton<UnitPreference>.instance.surroundedRaycastWidthMultiplyer, null, true))
                        {
                            zero.x = b.x + dir.x * 400f;
                            zero.z = b.z + dir.z * 400f;
                            NavMeshHit hit2;
                            // The scan needs a 100-unit in-bounds margin, while rechecking a
                            // cached direction uses 0. A cached direction can therefore survive
                            // closer to the edge than a new one could be found.
                            if (MonoBehaviourSingleton<TerrainModifiersManager>.instance.InBounds(zero.x, zero.z, 100f) && TerrainController.instance.IsWalkable(zero.x, zero.z, num) && !TerrainController.instance.Raycast(b, zero, out hit2, num))
                            {
                                this.lastRotationIndex = i;
                                break;
                            }
                        }
                    }
                    this.isSurrounded = (this.lastRotationIndex < 0);
                }
                return this.isSurrounded;
            }
        }

        /// <summary>
        /// The main-thread per-update pass. It applies a pending formation, refreshes stealth,
        /// spotting and the ranges derived from spotting, and updates morale and fatigue stats. It
        /// also settles limbering, processes hold requests, updates arcs and arrow, and toggles
        /// view visibility.
        /// </summary>
        public virtual void UpdateModifiers(bool init)
        {
            float rangeScaleSpeed = MonoBehaviourSingleton<UnitPreference>.instance.rangeScaleSpeed;
            bool flag = this.flags[(int)EUnitState.Running] || this.flags[(int)EUnitState.Walking];
            // rangeScale shrinks while flags[(int)EUnitState.Running] or flags[(int)EUnitState.Walking] is set and grows otherwise, then is
            // clamped. Example: speed 0.5 and deltaTime 0.1 give a step of ±0.05.
            this.rangeScale += (float)(flag ? -1 : 1) * rangeScaleSpeed * RuntimeVars.deltaTime;
            this.rangeScale = Mathf.Clamp(this.rangeScale, MonoBehaviourSingleton<UnitPreference>.instance.minRangeScale, MonoBehaviourSingleton<UnitPreference>.instance.maxRangeScale);
            if (this.formationApplyTime < RuntimeVars.time && this.formation != this.requestedFormation)
            {
                this.formation = this.requestedFormation;
                this.regimentModifier.RebuildFormation();
            }
            if (this.aiData != null && this.aiData.defenseFrontline != null)
            {
                this.aiData.defenseFrontline.Update();
            }
            this.stealthRange = this.StealthRange;
            this.spottingRange = this.SpottingRange;
            if (this.kind == EUnitKind.Supply && this.IsUnderAIControl)
            {
                // AI supply units scale their spotting, and with it threat, fallback and charge
                // ranges, by supplyAIThreatRangeModifier.
                this.spottingRange *= MonoBehaviourSingleton<UnitPreference>.instance.supplyAIThreatRangeModifier;
            }
            this.threatRange = this.spottingRange * this.entProps.rangeSettings.threatRangeModifier;
            // Skirmishers use a fixed threat range when it is positive. If targeted, it is raised
            // to the largest effective range among non-artillery enemies targeting this unit, plus
            // an extension. For example, an override of 200 and a targeting enemy at 300 give 300
            // plus the extension.
            if (this.kind == EUnitKind.Skirmish)
            {
                float skirmishersThreatRangeOverride = MonoBehaviourSingleton<UnitPreference>.instance.skirmishersThreatRangeOverride;
                if (this.targetedCount > 0)
                {
                    bool flag2 = false;
                    for (int i = 0; i < MonoBehaviourSingleton<UnitManager>.instance.unitsCount; i++)
                    {
                        UnitModel unitModel = MonoBehaviourSingleton<UnitManager>.instance.units[i];
                        if (unitModel.side != this.side && unitModel.kind != EUnitKind.Artillery && unitModel.target == this && skirmishersThreatRangeOverride < unitModel.effectiveRange)
                        {
                            flag2 = true;
                            skirmishersThreatRangeOverride = unitModel.effectiveRange;
                        }
                    }
                    if (flag2)
                    {
                        skirmishersThreatRangeOverride += MonoBehaviourSingleton<UnitPreference>.instance.skirmishersThreatRangeExtension;
                    }
                }
                if (skirmishersThreatRangeOverride > 0f)
                {
                    this.threatRange = skirmishersThreatRangeOverride;
                }
            }
            this.fallbackRange = this.spottingRange * this.entProps.rangeSettings.fallbackRangeModifier;
            this.chargeRange = this.spottingRange * this.entProps.rangeSettings.chargeRangeModifier;
            this.moraleModifier.UpdateStat();
            this.fatigueModifier.UpdateStat();
            if (this.flags[(int)EUnitState.MeleeCombat])
            {
                // In melee, limbering is switched by progress: limberingTime over
                // artilleryUnloadDuration below 0.5 stops it and above 0.5 starts it. An idle AI
                // unit that is limbered or limbering is unlimbered.
                float num = this.limberingTime / MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration;
                if (this.IsLimbering && num < 0.5f)
                {
                    this.IsLimbering = false;
                }
                else if (!this.IsLimbering && num > 0.5f)
                {
                    this.IsLimbering = true;
                }
            }
            else if (this.IsUnderAIControl && this.flags[(int)EUnitState.Idle] && (this.flags[(int)EUnitState.Limbered] || this.flags[(int)EUnitState.Limbering]))
            {
                this.IsLimbering = false;
            }
            if (this.requestedCancelHold)
            {
                // A requested hold cancel rotates toward the strongest attacker only if it is
                // valid, outside the attack sector and no enemy is in melee range. The request and
                // attacker are cleared either way.
                if (this.strongestAttacker != null && this.strongestAttacker.IsValid && !this.InArea(this.strongestAttacker, ERange.InRangeAttackSector) && !this.HasUnitsInArea(ERange.InMeleeAttackArea, true))
                {
                    Planner.instance.Rotate(this, this.strongestAttacker);
                }
                this.requestedCancelHold = false;
                this.strongestAttacker = null;
            }
            if (this.requestHold)
            {
                if (!this.flags[(int)EUnitState.Retreating] && !this.IsUnderAIControl)
                {
                    Planner.instance.HoldPosition(this, true);
                }
                this.requestHold = false;
            }
            if (this.kind != EUnitKind.General && this.kind != EUnitKind.Supply)
            {
                if (this.side == RuntimeVars.playerSide)
                {
                    // The attack arc is drawn for the one selected player unit with range above
                    // 100 that is not fighting, surrendered, retreating or limbered, and the only
                    // selected unit is not a general or supply. Fortified units aim the arc from
                    // the fortification centre at the target.
                    bool flag3 = this.isSelected && this.weapon.effectiveRange > 100f && !this.flags[(int)EUnitState.MeleeCombat] && !this.flags[(int)EUnitState.Surrendered] && !this.flags[(int)EUnitState.Retreating] && MonoBehaviourSingleton<GameInputController>.instance.selectedUnits.Count == 1 && MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0].kind != EUnitKind.General && MonoBehaviourSingleton<GameInputController>.instance.selectedUnits[0].kind != EUnitKind.Supply && !(this.flags[(int)EUnitState.Limbered] || this.flags[(int)EUnitState.Limbering]);
                    if (flag3 || this.view.RenderLines)
                    {
                        Quaternion renderRotation = this.transform.rotation;
                        if (this.fortification != null && this.target != null)
                        {
                            Vector3 normalized = Extensions.NormalizedDirection(this.target.position - this.fortification.Center);
                            renderRotation = Quaternion.LookRotation(normalized, Vector3.up);
                        }
                        this.view.UpdateArc(flag3, this.arcRange, Extensions.ConvertPos(this.rect.size), this.bboxCenter, renderRotation);
                    }
                }
                else if (MonoBehaviourSingleton<PlayerPreferences>.instance.showEnemyAttackSectors && this.weapon.effectiveRange > 100f)
                {
                    this.view.UpdateArc(true, this.arcRange, Extensions.ConvertPos(this.rect.size), this.bboxCenter, this.transform.rotation);
                }
            }
            if (this.side == RuntimeVars.playerSide)
            {
                // Attack arrows are drawn fully. Move arrows are drawn from the distance already
                // travelled.
                this.view.UpdateArrow(this.isAttackArrow ? 0f : this.passedDist);
            }
            bool flag4 = this.isViewEnabled;
            // Enemy units are shown only while spotted (flags[(int)EUnitState.VisibleToEnemy]). When hidden, dot alphas are
            // zeroed so no stale sprites remain.
            this.isViewEnabled = (RuntimeVars.playerSide == this.side || this.flags[(int)EUnitState.VisibleToEnemy]);
            if (flag4 != this.isViewEnabled)
            {
                this.view.RenderDots = this.isViewEnabled;
                if (!this.isViewEnabled)
                {
                    for (int j = 0; j < this.aliveDots; j++)
                    {
                        this.dots[j].losAlpha = (this.dots[j].renderAlpha = 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Locking also removes the unit from selection. Unlocking does not reselect it.
        /// </summary>
        public bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                if (this.locked == value)
                {
                    return;
                }
                this.locked = value;
                if (value)
                {
                    MonoBehaviourSingleton<GameInputController>.instance.RemoveFromSelection(this);
                }
            }
        }

        /// <summary>
        /// AI charge decision. It rejects low morale, blocked paths, missing charge ability and
        /// targets outside the charge area, and targets whose (melee + 1) ratio against this unit
        /// reaches the relative factor. It then compares weighted power around the enemy: attackers
        /// are this unit plus the enemy's other enemies, defenders are the enemy plus its allies.
        /// Units in the enemy's melee area count with melee power, and ranged units that have the
        /// enemy in range count with fire power. Reads aiData.commander, so it is for AI-controlled
        /// units.
        /// </summary>
        public bool CanCharge(UnitModel enemy)
        {
            if (this.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering)
            {
                return false;
            }
            if (this.IsBlocked(enemy))
            {
                return false;
            }
            bool flag = this.kind == EUnitKind.Cavalry;
            float num = flag ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.cavalryRelativeMeleeFactor : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.commonRelativeMeleeFactor;
            if (!this.abilProps.charge || !this.IsChargeAvailable(enemy) || !this.InArea(enemy, ERange.InChargeArea) || (enemy.MeleePower + 1f) / (this.MeleePower + 1f) >= num)
            {
                return false;
            }
            float strengthFirePowerFactor = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.strengthFirePowerFactor;
            float strengthMeleePowerFactor = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.strengthMeleePowerFactor;
            float num2 = strengthMeleePowerFactor * this.MeleePower;
            // The enemy's enemies list is fully read before AlliesInArea overwrites the shared
            // pool.
            Neighbor[] array = enemy.EnemiesInArea(ERange.InChargeArea);
            for (int i = 0; i < array.Length; i++)
            {
                Neighbor neighbor = array[i];
                if (neighbor == null)
                {
                    break;
                }
                if (!(neighbor.unit == this))
                {
                    if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) != (ERange)0)
                    {
                        num2 += strengthMeleePowerFactor * neighbor.unit.MeleePower;
                    }
                    else if (neighbor.unit.InArea(enemy, ERange.InRangeAttackArea))
                    {
                        num2 += strengthFirePowerFactor * neighbor.unit.FirePower;
                    }
                }
            }
            Neighbor[] array2 = enemy.AlliesInArea(ERange.InChargeArea);
            float num3 = strengthMeleePowerFactor * enemy.MeleePower;
            for (int j = 0; j < array2.Length; j++)
            {
                Neighbor neighbor2 = array2[j];
                if (neighbor2 == null)
                {
                    break;
                }
                if (!(neighbor2.unit == this))
                {
                    if ((neighbor2.inRangeArea & ERange.InMeleeAttackArea) != (ERange)0)
                    {
                        num3 += strengthMeleePowerFactor * neighbor2.unit.MeleePower;
                    }
                    else if (neighbor2.unit.InArea(enemy, ERange.InRangeAttackArea))
                    {
                        num3 += strengthFirePowerFactor * neighbor2.unit.FirePower;
                    }
                }
            }
            float chargeMeleeBonus = this.aiData.commander.Settings.aiChargeStrengthFactor;
            if (enemy.kind == EUnitKind.Artillery)
            {
                chargeMeleeBonus *= this.aiData.commander.Settings.chargeArtilleryPowerFactor;
            }
            // Less cover on the target raises the bar: cover 0.25 and a factor of 0.4 give × 1.3.
            // Artillery targets apply their own factor first.
            chargeMeleeBonus *= (1f + (1f - enemy.cover) * this.aiData.commander.Settings.chargeCoveredUnitPowerFactor);
            if (num2 <= num3 * chargeMeleeBonus)
            {
                return false;
            }
            // Charges only when no enemies stand on the path to the target.
            bool flag2 = UnitUtil.HasEnemiesOnPathToTarget(this, enemy, false, 0f);
            return !flag2;
        }

        /// <summary>
        /// Formats as name(side_id) for logs.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new object[]
            {
                this.name,
                "(",
                this.side,
                "_",
                this.id,
                ")"
            });
        }

        public void RenderLOS()
        {
            MonoBehaviourSingleton<TerrainModifiersManager>.instance.RenderLOS(this.losGrids, this.losGridsCount, this.position, this.spottingRange);
        }

        /// <summary>
        /// These HUD flag helpers act only when the HUD is a UnitHud. Other HUD types ignore them.
        /// </summary>
        public virtual void HoldFlag()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.HoldFlag();
            }
        }

        public virtual void CancelHoldFlag()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.CancelHoldFlag();
            }
        }

        public void FortifyFlag()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.FortifyFlag();
            }
        }

        public void CancelFortify()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.CancelFortify();
            }
        }

        /// <summary>
        /// Works with any BaseHud through its flagEffect.
        /// </summary>
        public void HighlightFlag()
        {
            if (this.hud != null)
            {
                this.hud.flagEffect.HighlightFlag();
            }
        }

        /// <summary>
        /// Turning in place also counts as moving, which affects reload and range scaling.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return this.flags[(int)EUnitState.Walking] || this.flags[(int)EUnitState.Running] || this.flags[(int)EUnitState.TurnOnPlace];
            }
        }

        /// <summary>
        /// Units that cannot split off scouts throw. Subclasses that can must override this.
        /// </summary>
        public virtual void CreateScout()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Merges a scout back in. Condition, morale, training data and ammo become hp-weighted
        /// means, computed before hp changes; 800 hp at 0.9 with 200 hp at 0.5 gives 0.82. Hp and
        /// maxHP are summed. Extra dots from the view curve are inserted at aliveDots, with the
        /// arrays grown first if needed, and the formation is rebuilt. The scout's damage credit
        /// carries over and the scout is removed.
        /// </summary>
        public virtual void AttachScout(ScoutModel scout)
        {
            float num = this.hp + scout.hp;
            this.condition = (this.condition * this.hp + scout.condition * scout.hp) / num;
            this.morale = (this.morale * this.hp + scout.morale * scout.hp) / num;
            this.currentData.Sum(this.hp, scout.currentData, scout.hp);
            this.ammunitionTotalCost = (this.ammunitionTotalCost * this.hp + scout.ammunitionTotalCost * scout.hp) / num;
            this.ammunitionCurrentCost = (this.ammunitionCurrentCost * this.hp + scout.ammunitionCurrentCost * scout.hp) / num;
            this.ammunitionFireCost = (this.ammunitionFireCost * this.hp + scout.ammunitionFireCost * scout.hp) / num;
            this.HP = num;
            this.maxHP += scout.maxHP;
            int num2 = Mathf.RoundToInt(this.entity.viewDependency.Evaluate(this.hp)) - this.aliveDots;
            if (num2 > 0)
            {
                if (num2 + this.renderDots > this.maxDots)
                {
                    this.IncreaseMaxDotsCount(num2 + this.renderDots);
                }
                for (int i = this.aliveDots; i < this.renderDots; i++)
                {
                    this.dots[i + num2] = this.dots[i];
                }
                // The new dots go right after the current alive ones and count as both alive and
                // rendered.
                for (int j = 0; j < num2; j++)
                {
                    this.dots[this.aliveDots + j] = new Dot();
                }
                this.renderDots += num2;
                this.aliveDots += num2;
                this.regimentModifier.RebuildFormation();
                this.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
            }
            this.canCreateScout = true;
            this.totalInflictedDamage += scout.totalInflictedDamage;
            this.moraleModifier.lastFrameInflictedDamage += scout.moraleModifier.lastFrameInflictedDamage;
            MonoBehaviourSingleton<UnitManager>.instance.RemoveUnitImmediate(scout);
        }

        /// <summary>
        /// Only grows. The arrays are copied over, melee flags are cleared because meleeDots is
        /// reset to empty, and maxDots follows the new size.
        /// </summary>
        public void IncreaseMaxDotsCount(int count)
        {
            if (count <= this.dots.Length)
            {
                return;
            }
            Dot[] array = new Dot[count];
            for (int i = this.dots.Length - 1; i >= 0; i--)
            {
                array[i] = this.dots[i];
                if (array[i] != null)
                {
                    array[i].inMelee = false;
                }
            }
            this.dots = array;
            this.meleeDotsCount = 0;
            this.meleeDots = new Dot[count];
            this.maxDots = count;
        }

        /// <summary>
        /// Takes a scout's hp out of this unit and drops the dots the view curve no longer supports
        /// by shifting later dots down. For example, 10 alive dots falling to 7 move dots from
        /// index 3 onward to index 0.
        /// </summary>
        protected void SubScout(ScoutModelInitData scout)
        {
            this.HP = this.hp - scout.hp;
            this.maxHP -= scout.maxHP;
            int num = this.aliveDots - Mathf.RoundToInt(this.entity.viewDependency.Evaluate(this.hp));
            if (num > 0)
            {
                for (int i = num; i < this.renderDots; i++)
                {
                    this.dots[i - num] = this.dots[i];
                    this.dots[i] = null;
                }
                this.aliveDots -= num;
                this.renderDots -= num;
                this.regimentModifier.RebuildFormation();
                this.regimentModifier.InitDotPositions(GOAP.Modifier.Regiment.EOffset.Idle);
            }
        }

        public virtual void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
        }

        public virtual void AddContainsId(List<uint> ids)
        {
            ids.Add(this.id);
        }

        /// <summary>
        /// Scans every rendered dot, dead ones included, starting from dot 0. On ties the earlier
        /// dot is kept.
        /// </summary>
        public Dot GetClosestDot(Vector2 point)
        {
            float num = Vector2.Distance(point, this.dots[0].pos);
            int num2 = 0;
            for (int i = 1; i < this.renderDots; i++)
            {
                float num3 = Vector2.Distance(point, this.dots[i].pos);
                if (num3 < num)
                {
                    num = num3;
                    num2 = i;
                }
            }
            return this.dots[num2];
        }

        public virtual bool Contains(string targetStrID)
        {
            return targetStrID == this.strID;
        }

        public virtual bool Contains(uint brigadeID)
        {
            return this.id == brigadeID;
        }

        /// <summary>
        /// Changes sides. It releases hold, group, selection, placeholder and charge, and leaves
        /// the old commander. Then it flips side and the Surrendered flag, reassigns the army
        /// order, joins the new commander, and updates the view and notices. Melee ties and the
        /// neighbour list are cleared, and colliders are rebuilt at once.
        /// </summary>
        public void Surrender()
        {
            this.lastSurroundedTimeUpdate = 0f;
            this.CancelHoldFire();
            this.ExitFromGroup();
            MonoBehaviourSingleton<GameInputController>.instance.RemoveFromSelection(this);
            this.ReleasePlaceholder();
            bool flag = this.kind == EUnitKind.Supply;
            if (this.flags[(int)EUnitState.Charging])
            {
                this.chargeModifier.Cancel();
            }
            this.view.CleanupArrow();
            CommanderManager.instance.RemoveUnit(this);
            UnityEngine.Debug.Log(this.name + " <color=yellow> will surrender</color>");
            this.Selected = false;
            this.view.RenderLines = false;
            // Surrender flips the side and toggles flags[(int)EUnitState.Surrendered], so surrendering twice returns a
            // captured unit to its original side. IsCaptured compares against the entity's side.
            this.side = ESideUtil.Opposite(this.side);
            this.flags[(int)EUnitState.Surrendered] = !this.flags[(int)EUnitState.Surrendered];
            this.AssignArmyOrder();
            CommanderManager.instance.AddUnit(this);
            this.view.UpdateSide(this.kind == EUnitKind.Supply);
            MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.AddNotification(this.side, ScriptLocalization.Get("Battle/Message/Surrender").Replace("{[UNIT_NAME]}", this.name), this.PositionV2, "Surrender");
            MonoBehaviourSingleton<UnitManager>.instance.CleanUpTargets(this);
            this.isColliderDirty = true;
            // The neighbour list is emptied until the next collider pass rebuilds it, so area
            // queries return nothing in between.
            this.neighborsCount = 0;
            this.meleeDotsCount = 0;
            for (int i = 0; i < this.aliveDots; i++)
            {
                Dot dot = this.dots[i];
                dot.inMelee = false;
                if (dot.followDot)
                {
                    dot.followDot = false;
                    // Follow links are broken on both ends only when they point at each other, so
                    // no enemy dot keeps chasing a dot that changed sides.
                    if (dot.targetDot.targetDot == dot)
                    {
                        dot.targetDot.followDot = false;
                    }
                }
            }
            this.flags[(int)EUnitState.MeleeCombat] = false;
            MonoBehaviourSingleton<UnitManager>.instance.UpdateColliders(true);
            if (this.hud != null)
            {
                this.SendBattleHudMessage("ShowSurrenderNotification");
                this.SendBattleHudMessage("ShowSpotNotification");
                this.hud.OnSurrenderer();
            }
            if (this.inBounds)
            {
                MonoBehaviourSingleton<BattleUIController>.instance.pages.general.armyOrder.MarkDirty();
            }
            // Captured units are put into convoy formation, and units returned to their side go
            // back to line. Supply units instead resupply both infantry and artillery.
            if (!flag)
            {
                this.Formation = ((!this.flags[(int)EUnitState.Surrendered]) ? EFormation.Line : EFormation.Convoy);
            }
            else
            {
                SupplyModel supplyModel = (SupplyModel)this;
                supplyModel.SupplyInfantry = true;
                supplyModel.SupplyArtillery = true;
            }
            // An AI-controlled non-supply unit that is now captured gets the planner's surrender
            // handling. All other cases simply go idle.
            if (this.IsUnderAIControl && !flag && this.flags[(int)EUnitState.Surrendered])
            {
                Planner.instance.Surrender(this);
            }
            else
            {
                this.Idle();
            }
            this.UpdateUnmergeRectScale();
        }

        /// <summary>
        /// Adds a probability from the curve at own hp over the attacker's hp and flags the unit.
        /// The roll itself happens in the next CheckGlobalActions, before the next reset clears it.
        /// </summary>
        public void AskToSurrender(UnitModel attacker)
        {
            if (!this.CanSurrender)
            {
                return;
            }
            this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderRangeHPProbability.Evaluate(this.hp / attacker.hp);
            this.isAskedToSurrender = true;
        }

        /// <summary>
        /// Like AskToSurrender, but scaled by the melee curve at the share of dots in melee. With
        /// no dots engaged the added amount depends on the curve's value at 0.
        /// </summary>
        public void AskToSurrenderMelee(UnitModel attacker)
        {
            if (!this.CanSurrender)
            {
                return;
            }
            this.surrenderProbability += MonoBehaviourSingleton<UnitPreference>.instance.surrenderMeleeHPProbability.Evaluate(this.hp / attacker.hp) * MonoBehaviourSingleton<UnitPreference>.instance.surrenderMeleeFactor.Evaluate((float)this.meleeDotsCount / (float)this.aliveDots);
            this.isAskedToSurrender = true;
        }

        /// <summary>
        /// Clears hold-fire and its HUD flag only when it is set.
        /// </summary>
        public void CancelHoldFire()
        {
            if (this.flags[(int)EUnitState.HoldingFire])
            {
                this.CancelHoldFireFlag();
                this.flags[(int)EUnitState.HoldingFire] = false;
            }
        }

        public void HoldFire()
        {
            this.flags[(int)EUnitState.HoldingFire] = true;
            this.HoldFireFlag();
        }

        public void HoldFireFlag()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.HoldFireFlag();
            }
        }

        public void CancelHoldFireFlag()
        {
            UnitHud unitHud = this.hud as UnitHud;
            if (unitHud != null)
            {
                unitHud.CancelHoldFireFlag();
            }
        }

        /// <summary>
        /// Clears hold position and its HUD flag only when it is set.
        /// </summary>
        public void CancelHold()
        {
            if (this.flags[(int)EUnitState.HoldingPosition])
            {
                this.CancelHoldFlag();
                this.flags[(int)EUnitState.HoldingPosition] = false;
            }
        }

        /// <summary>
        /// Instantiates the entity's HUD prefab under the battle HUD parent and initialises it.
        /// Init calls this only for living units.
        /// </summary>
        protected virtual void CreateBattleHud()
        {
            RectTransform rectTransform = UnityEngine.Object.Instantiate<RectTransform>(this.entity.battleHud);
            rectTransform.SetParent(MonoBehaviourSingleton<BattleUIController>.instance.level0.unitHUDParent, false);
            this.hud = rectTransform.GetComponent<BaseHud>();
            this.hud.Init(this);
        }

        public void DestroyBattleHud()
        {
            if (this.hud != null)
            {
                this.hud.Destroy();
                this.hud = null;
            }
        }

        /// <summary>
        /// Uses Unity's SendMessage with DontRequireReceiver, so a HUD without a handler for the
        /// message ignores it.
        /// </summary>
        public void SendBattleHudMessage(string messageType)
        {
            if (this.hud != null)
            {
                this.hud.SendMessage(messageType, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Any pending target fortification is always released and replaced by value, even when
        /// value is already the occupied one. On a real change the old fortification loses its
        /// unit, morale impacts are reset from the entity and each scaled by the new
        /// fortification's factors, and AI keep priority, radius and shoot direction come from it.
        /// Clearing cancels the fortify HUD flag. Fire arc, cover and melee are recomputed in both
        /// cases.
        /// </summary>
        public Fortification Fortification
        {
            get
            {
                return this.fortification;
            }
            set
            {
                if (this.targetFortification != null)
                {
                    this.targetFortification.targetUnit = null;
                    this.keepPosPriority = 0f;
                }
                this.targetFortification = value;
                if (this.fortification == value)
                {
                    return;
                }
                if (this.fortification != null)
                {
                    this.keepPosPriority = 0f;
                    this.fortification.assignedUnit = null;
                }
                this.fortification = value;
                this.moraleImpacts = this.entity.moraleImpacts;
                if (this.fortification != null)
                {
                    this.fortification.assignedUnit = this;
                    // Each impact is the entity value times the fortification factor, so a
                    // regeneration of 1.0 with a factor of 1.5 gives 1.5.
                    this.moraleImpacts.regeneration = this.moraleImpacts.regeneration * this.fortification.modifiers.moraleModifiers.regeneration;
                    this.moraleImpacts.inflictedRangeDamage = this.moraleImpacts.inflictedRangeDamage * this.fortification.modifiers.moraleModifiers.inflictedRangeDamage;
                    this.moraleImpacts.inflictedMeleeDamage = this.moraleImpacts.inflictedMeleeDamage * this.fortification.modifiers.moraleModifiers.inflictedMeleeDamage;
                    this.moraleImpacts.getFrontDamage = this.moraleImpacts.getFrontDamage * this.fortification.modifiers.moraleModifiers.getFrontDamage;
                    this.moraleImpacts.getFlankDamage = this.moraleImpacts.getFlankDamage * this.fortification.modifiers.moraleModifiers.getFlankDamage;
                    this.moraleImpacts.getRearDamage = this.moraleImpacts.getRearDamage * this.fortification.modifiers.moraleModifiers.getRearDamage;
                    this.moraleImpacts.getCollateralDamage = this.moraleImpacts.getCollateralDamage * this.fortification.modifiers.moraleModifiers.getCollateralDamage;
                    this.moraleImpacts.getArtilleryShellDamage = this.moraleImpacts.getArtilleryShellDamage * this.fortification.modifiers.moraleModifiers.getArtilleryShellDamage;
                    this.moraleImpacts.getArtillerySolidShotDamage = this.moraleImpacts.getArtillerySolidShotDamage * this.fortification.modifiers.moraleModifiers.getArtillerySolidShotDamage;
                    this.moraleImpacts.getArtilleryCanisterDamage = this.moraleImpacts.getArtilleryCanisterDamage * this.fortification.modifiers.moraleModifiers.getArtilleryCanisterDamage;
                    this.moraleImpacts.getMeleeDamage = this.moraleImpacts.getMeleeDamage * this.fortification.modifiers.moraleModifiers.getMeleeDamage;
                    this.moraleImpacts.getSmallArmsDamage = this.moraleImpacts.getSmallArmsDamage * this.fortification.modifiers.moraleModifiers.getSmallArmsDamage;
                    if (this.fortification.currentAISettings != null)
                    {
                        this.keepPosPriority = this.fortification.currentAISettings.priority;
                        this.placeholderRadius = this.fortification.currentAISettings.radius;
                    }
                    this.shootDirection = GOAP.Modifier.Regiment.CalcRotationIndex(value.Direction.x, value.Direction.z);
                }
                else
                {
                    this.CancelFortify();
                }
                FortificationsManager.instance.UpdateSelection(MonoBehaviourSingleton<GameInputController>.instance.selectedUnits);
                this.UpdateFireArc();
                this.cover = this.CalcCover();
                this.melee = this.Melee;
            }
        }

        /// <summary>
        /// AI control is defined only by having aiData. Several members read aiData without
        /// checking it.
        /// </summary>
        public bool IsUnderAIControl
        {
            get
            {
                return this.aiData != null;
            }
        }

        public uint ID
        {
            get
            {
                return this.id;
            }
        }

        public string StrId
        {
            get
            {
                return this.strID;
            }
        }

        public virtual int Stars
        {
            get
            {
                return UnitStatSettings.GetStars(this.level);
            }
        }

        public EUnitKind Kind
        {
            get
            {
                return this.kind;
            }
        }

        public ESide Side
        {
            get
            {
                return this.side;
            }
        }

        public UnitOfficer Officer
        {
            get
            {
                return this.officer;
            }
        }

        public WeaponTemplate Weapon
        {
            get
            {
                return this.weapon;
            }
        }

        /// <summary>
        /// The number of weapons shown for the current hp, as computed by the weapon template.
        /// </summary>
        public int WeaponCount
        {
            get
            {
                return this.weapon.CountForHP(this.hp);
            }
        }

        /// <summary>
        /// Private setter. It raises OnIntHPChanged only on a real change, so repeated fractional
        /// damage within one integer step fires no event.
        /// </summary>
        public int IntHP
        {
            get
            {
                return this.intHP;
            }
            private set
            {
                if (this.intHP == value)
                {
                    return;
                }
                this.intHP = value;
                if (this.OnIntHPChanged != null)
                {
                    this.OnIntHPChanged(this.intHP);
                }
            }
        }

        /// <summary>
        /// Private setter. It keeps IntHP as the ceiling of hp, so 10.2 shows as 11.
        /// </summary>
        public float HP
        {
            get
            {
                return this.hp;
            }
            private set
            {
                this.hp = value;
                this.IntHP = Mathf.CeilToInt(this.hp);
            }
        }

        public float MaxHP
        {
            get
            {
                return this.maxHP;
            }
        }

        public BaseUnitData StartData
        {
            get
            {
                return this.startData;
            }
        }

        public BaseUnitData CurrentData
        {
            get
            {
                return this.currentData;
            }
        }

        public BaseUnitData ActualData
        {
            get
            {
                return this.actualData;
            }
        }

        public SkillData SkillData
        {
            get
            {
                return this.skillData;
            }
        }

        public Entity Entity
        {
            get
            {
                return this.entity;
            }
        }

        public CorpsController Corps
        {
            get
            {
                return this.corpsCtrl;
            }
        }

        public DivisionController Division
        {
            get
            {
                return this.divisionCtrl;
            }
        }

        public float Condition
        {
            get
            {
                return this.condition;
            }
        }

        public float Morale
        {
            get
            {
                return this.morale;
            }
        }

        public virtual GeneralModel NearGeneral
        {
            get
            {
                return this.nearGeneral;
            }
            set
            {
                this.nearGeneral = value;
            }
        }

        public float Cover
        {
            get
            {
                return this.cover;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public float TotalInflictedDamage
        {
            get
            {
                return this.totalInflictedDamage;
            }
        }

        public float ReloadTime
        {
            get
            {
                return this.reloadTime;
            }
        }

        public float ReloadDuration
        {
            get
            {
                return this.reloadDuration;
            }
        }

        public float AmmunitionCurrentCost
        {
            get
            {
                return this.ammunitionCurrentCost;
            }
        }

        public float AmmunitionTotalCost
        {
            get
            {
                return this.ammunitionTotalCost;
            }
        }

        public ETerrain TerrainID
        {
            get
            {
                return this.terrainID;
            }
        }

        /// <summary>
        /// Captured means the current side differs from the entity's own side, which Surrender
        /// toggles.
        /// </summary>
        public bool IsCaptured
        {
            get
            {
                return this.side != this.entity.properties.side;
            }
        }

        public int Level
        {
            get
            {
                return this.level;
            }
        }

        public float CommandRadius
        {
            get
            {
                return this.commandRadius;
            }
        }

        public virtual int SpawnSlotsCount
        {
            get
            {
                return 1;
            }
        }

        public virtual Entity.Sprites Sprites
        {
            get
            {
                return this.entity.sprites;
            }
        }

        /// <summary>
        /// The size of the given formation for the current number of alive dots, taken from the
        /// entity.
        /// </summary>
        public virtual Vector2 CalcSize(EFormation formation)
        {
            return this.entity.GetSize(formation, this.aliveDots);
        }

        public virtual bool DisplayInUnitsList
        {
            get
            {
                return this.side == RuntimeVars.playerSide && this.IsValid;
            }
        }

        /// <summary>
        /// For AI units, since it reads aiData. They must not be returning, retreating, falling
        /// back or locked, must have morale above wavering, and their last goal time must have
        /// passed.
        /// </summary>
        public bool IsReadyForPlaceholder
        {
            get
            {
                return !this.flags[(int)EUnitState.ReturningToPlaceholder] && !this.flags[(int)EUnitState.Retreating] && !this.flags[(int)EUnitState.Fallback] && !this.Locked && this.morale > MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering && this.aiData.lastGoalTime < RuntimeVars.time;
            }
        }

        /// <summary>
        /// Used only for units with the front-lines ability. A fortification candidate is looked up
        /// first when the unit can fortify, and its priorityToChoose is used when trying front
        /// lines. If no front line is taken, the unit targets that fortification instead. Units
        /// without the ability always get false, even if a fortification was found.
        /// </summary>
        public bool AssignToPlaceholder(bool runAction = true, float goalPriority = 0f)
        {
            Fortification fortification = (!this.abilProps.fortify) ? null : FortificationsManager.instance.FindPlaceholder(this, goalPriority);
            if (this.abilProps.useFrontLines)
            {
                float priorityToChoose = (!(fortification != null) || fortification.currentAISettings == null) ? 0f : fortification.currentAISettings.priorityToChoose;
                if (FrontLinesHolder.instance.FindAndAssignUnitToPlaceholder(this, priorityToChoose, goalPriority))
                {
                    if (runAction)
                    {
                        Planner.instance.HoldPlaceholderIdle(this);
                    }
                    return true;
                }
                if (fortification != null)
                {
                    if (fortification.currentAISettings != null)
                    {
                        this.keepPosPriority = fortification.currentAISettings.priority;
                        this.placeholderRadius = fortification.currentAISettings.radius;
                    }
                    this.targetFortification = fortification;
                    fortification.targetUnit = this;
                    if (runAction)
                    {
                        Planner.instance.TakeFortification(fortification, this, false);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the pending fortification, then leaves the occupied fortification if there is
        /// one. Otherwise it releases any front-line slot.
        /// </summary>
        public void ReleasePlaceholder()
        {
            if (this.targetFortification != null)
            {
                this.targetFortification.targetUnit = null;
                this.targetFortification = null;
            }
            if (this.fortification != null)
            {
                this.Fortification = null;
            }
            else
            {
                FrontLinesHolder.instance.ReleaseUnit(this);
            }
        }

        public EGoalType GoalType
        {
            get
            {
                return EGoalType.Unit;
            }
        }

        public virtual float InputDamageModifier
        {
            get
            {
                return this.entity.inputDamageModifier;
            }
        }

        /// <summary>
        /// Called after the collider pass has read the dirty flags, so the next move or turn starts
        /// from clean.
        /// </summary>
        public virtual void AfterCollidersUpdate()
        {
            this.isTransformDirty = false;
            this.isColliderDirty = false;
        }

        /// <summary>
        /// Rebuilds skillData from scratch, adding nearby-general and corps bonuses. Player units
        /// without a fit officer gain an efficiency bonus. Outside historical battles, reputation
        /// adds morale, and command below the officer requirement scales officerEfficiency: a
        /// requirement of 50 with command 40 gives × 0.8.
        /// </summary>
        protected virtual void ApplySkills()
        {
            this.skillData.Clear();
            if (this.nearGeneral != null)
            {
                this.nearGeneral.ApplyRadiusSkillsTo(this);
            }
            if (this.campaignGeneral != null)
            {
                UnitUtil.ApplyCorpsSkillsTo(this.campaignGeneral, this);
            }
            if (this.side == RuntimeVars.playerSide)
            {
                if (this.officer == null || this.officer.dead || this.officer.wounded)
                {
                    this.skillData.bonusData.efficiency += this.currentData.EfficiencyClamped * this.entity.officerDamagedEfficiencyBonus;
                }
                if (RuntimeVars.startMode != EStartMode.HistoricalBattle)
                {
                    this.skillData.bonusData.morale += Config.gameSettings.moraleFromReputation.Evaluate((float)PlayerController.instance.Reputation);
                    float a = this.entity.officerCommandRequirements.Evaluate(this.hp / this.entity.createSettings.hp.max);
                    float command = this.Command;
                    if (command < a)
                    {
                        this.skillData.officerEfficiency *= command / a;
                    }
                }
            }
        }

        /// <summary>
        /// Clamps the training data, adds skills, clamps again, applies officer efficiency and
        /// clamps a final time, so no stage can go past the maximum.
        /// </summary>
        public void RecalcSkills()
        {
            this.ApplySkills();
            this.actualData = this.currentData;
            this.actualData.ClampMax();
            this.actualData += this.skillData;
            this.actualData.ClampMax();
            this.actualData.efficiency *= this.skillData.officerEfficiency;
            this.actualData.ClampMax();
        }

        /// <summary>
        /// Checks against the unit navmesh areas only. Border areas are not included.
        /// </summary>
        public bool IsWalkable(Vector3 position)
        {
            return NavMeshUtil.IsWalkable(position, NavMeshArea.UnitAreaMask);
        }

        public bool SamplePosition(ref Vector3 position)
        {
            return NavMeshUtil.SamplePosition(ref position, NavMeshArea.UnitAreaMask);
        }

        public virtual bool IgnoreBySideLoseBrigadesMissionGoal
        {
            get
            {
                return this.State(EUnitState.Shutter);
            }
        }

        public virtual string HudSpriteName
        {
            get
            {
                string text = this.kind.ToString() + this.side.ToString();
                if (this.State(EUnitState.Surrendered))
                {
                    text = "capture_" + text;
                }
                return text;
            }
        }

        public virtual bool CanBeControlledByAi
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Pushes a unit sitting on or past the field edge 2 units further out on each axis where
        /// it is out, then snaps that point to the navmesh. If that fails, it tries ±2 along the
        /// edge. As a last resort it raycasts toward the point, border areas included, and stops
        /// where the ray hits.
        /// </summary>
        public void JumpOutsideBounds()
        {
            Vector3 vector = this.position;
            vector.y = 0f;
            Vector3 vector2 = vector;
            Vector2 minGameFieldPos = TerrainController.instance.minGameFieldPos;
            Vector2 maxGameFieldPos = TerrainController.instance.maxGameFieldPos;
            if (vector.x <= minGameFieldPos.x)
            {
                vector2.x = vector2.x - 2f;
            }
            else if (vector.x >= maxGameFieldPos.x)
            {
                vector2.x = vector2.x + 2f;
            }
            if (vector.z <= minGameFieldPos.y)
            {
                vector2.z = vector2.z - 2f;
            }
            else if (vector.z >= maxGameFieldPos.y)
            {
                vector2.z = vector2.z + 2f;
            }
            if (!this.SamplePosition(ref vector2))
            {
                Vector3 position = vector2;
                Vector3 position2 = vector2;
                if (vector.x < minGameFieldPos.x || vector.x > maxGameFieldPos.x)
                {
                    position.z = position.z + 2f;
                    position2.z = position2.z - 2f;
                }
                if (vector.z < minGameFieldPos.y || vector.z > maxGameFieldPos.y)
                {
                    position.x = position.x + 2f;
                    position2.x = position2.x - 2f;
                }
                if (this.SamplePosition(ref position))
                {
                    vector2 = position;
                }
                else if (this.SamplePosition(ref position2))
                {
                    vector2 = position2;
                }
                else
                {
                    NavMeshHit navMeshHit;
                    if (NavMesh.Raycast(vector, vector2, out navMeshHit, NavMeshArea.UnitAreaMask | NavMeshArea.BorderMask))
                    {
                        vector2 = navMeshHit.position;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError(base.GetType().ToString() + ".JumpOutsideBounds(): This should never happens");
                    }
                }
            }
            this.Position = vector2;
        }

        /// <summary>
        /// The friendly-fire modifier must stay at or above the hold threshold for this unit's
        /// side. Player and AI units use different thresholds.
        /// </summary>
        public bool IsBlockedFriendlyFire(UnitModel enemy)
        {
            float num = (RuntimeVars.playerSide == this.side) ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.friendlyFireHoldThreshold : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.aiFriendlyFireHoldThreshold;
            return MonoBehaviourSingleton<UnitManager>.instance.GetFriendlyFireModifier(this, enemy) < num;
        }

        /// <summary>
        /// Removes by swapping with the last live entry, so neighbour order is not kept. An unknown
        /// id changes nothing.
        /// </summary>
        public void RemoveNeighbor(uint neighborId)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                if (this.neighbors[i].unit.id == neighborId)
                {
                    if (i != --this.neighborsCount)
                    {
                        Neighbor item = this.neighbors[i];
                        this.neighbors[i] = this.neighbors[this.neighborsCount];
                        this.neighbors[this.neighborsCount] = item;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the cached minimum distance for a neighbour and falls back to centre distance for
        /// other units.
        /// </summary>
        public float MinDistance(UnitModel neighbor)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                if (this.neighbors[i].unit.id == neighbor.id)
                {
                    return this.neighbors[i].minDistance;
                }
            }
            return this.Distance(neighbor);
        }

        /// <summary>
        /// These distance helpers work on the XZ plane and ignore height. Vector2 points use y as
        /// world z.
        /// </summary>
        public float Distance(UnitModel unit)
        {
            float num = this.position.x - unit.position.x;
            float num2 = this.position.z - unit.position.z;
            return Mathf.Sqrt(num * num + num2 * num2);
        }

        public float SqrDistance(UnitModel unit)
        {
            float num = this.position.x - unit.position.x;
            float num2 = this.position.z - unit.position.z;
            return num * num + num2 * num2;
        }

        public float Distance(Vector2 point)
        {
            float num = this.position.x - point.x;
            float num2 = this.position.z - point.y;
            return Mathf.Sqrt(num * num + num2 * num2);
        }

        public float SqrDistance(Vector2 point)
        {
            float num = this.position.x - point.x;
            float num2 = this.position.z - point.y;
            return num * num + num2 * num2;
        }

        public float Distance(Vector3 point)
        {
            float num = this.position.x - point.x;
            float num2 = this.position.z - point.z;
            return Mathf.Sqrt(num * num + num2 * num2);
        }

        public float SqrDistance(Vector3 point)
        {
            float num = this.position.x - point.x;
            float num2 = this.position.z - point.z;
            return num * num + num2 * num2;
        }

        /// <summary>
        /// On the XZ plane, strictly closer than radius.
        /// </summary>
        public bool InRange(Vector3 point, float radius)
        {
            return this.SqrDistance(point) < radius * radius;
        }

        public Neighbor[] EnemiesInArea(ERange area)
        {
            return this.EnemiesInArea(area, true);
        }

        /// <summary>
        /// Keeps enemies whose area bits include every bit of area. Results go into the shared
        /// static pool with a null after the last hit, so the array must be read before any other
        /// pool query runs.
        /// </summary>
        public Neighbor[] EnemiesInArea(ERange area, bool excludeCaptives)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                // Units with flags[(int)EUnitState.Surrendered] set are skipped only when excludeCaptives is true; the
                // one-argument overload passes true.
                if (excludeCaptives && neighbor.unit.flags[(int)EUnitState.Surrendered])
                {
                    continue;
                }
                if (neighbor.isEnemy && (neighbor.inRangeArea & area) == area)
                {
                    UnitModel.NeighborsPool[num++] = neighbor;
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        /// <summary>
        /// Despite the filter, it keeps enemies that are surrendered or are supply units. Other
        /// enemies are skipped.
        /// </summary>
        public Neighbor[] CaptiveEnemiesInArea(ERange area)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (!neighbor.unit.flags[(int)EUnitState.Surrendered] && neighbor.unit.kind != EUnitKind.Supply)
                {
                    continue;
                }
                if (neighbor.isEnemy && (neighbor.inRangeArea & area) == area)
                {
                    UnitModel.NeighborsPool[num++] = neighbor;
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        /// <summary>
        /// Allies only, needing every bit of area, and returned through the same shared pool.
        /// </summary>
        public Neighbor[] AlliesInArea(ERange area)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (!neighbor.isEnemy && (neighbor.inRangeArea & area) == area)
                {
                    UnitModel.NeighborsPool[num++] = neighbor;
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        public Neighbor[] NeighborsInArea(ERange area)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if ((neighbor.inRangeArea & area) == area)
                {
                    UnitModel.NeighborsPool[num++] = neighbor;
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        /// <summary>
        /// Collects neighbours of either side, other than the target, that are in range and in the
        /// blocking sector, are not in this unit's melee area, and are not in melee with the
        /// target. It uses the shared pool.
        /// </summary>
        public Neighbor[] FriendlyFireNeighbors(UnitModel targetUnit)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (targetUnit.id != neighbor.unit.id && (neighbor.inRangeArea & (ERange.InRangeAttackArea | ERange.InBlocksAttackSector)) == (ERange.InRangeAttackArea | ERange.InBlocksAttackSector) && (neighbor.inRangeArea & ERange.InMeleeAttackArea) == (ERange)0)
                {
                    bool flag = false;
                    for (int j = 0; j < targetUnit.neighborsCount; j++)
                    {
                        Neighbor neighbor2 = targetUnit.neighbors[j];
                        if (neighbor.unit.id == neighbor2.unit.id && (neighbor2.inRangeArea & ERange.InMeleeAttackArea) != (ERange)0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        UnitModel.NeighborsPool[num++] = neighbor;
                    }
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        public bool HasUnitsInArea(ERange area, bool isEnemy)
        {
            return this.HasUnitsInArea(area, isEnemy, false);
        }

        /// <summary>
        /// Needs every bit of area. isEnemy chooses enemies or allies, and skipCaptive ignores
        /// surrendered units.
        /// </summary>
        public bool HasUnitsInArea(ERange area, bool isEnemy = true, bool skipCaptive = false)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (skipCaptive && neighbor.unit.flags[(int)EUnitState.Surrendered])
                {
                    continue;
                }
                if ((neighbor.inRangeArea & area) == area && neighbor.isEnemy == isEnemy)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Strict: a neighbour exactly at rangeRadius does not count.
        /// </summary>
        public bool HasUnitsInRadius(float rangeRadius, bool isEnemy = true, bool skipCaptive = false)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (skipCaptive && neighbor.unit.flags[(int)EUnitState.Surrendered])
                {
                    continue;
                }
                if (neighbor.isEnemy == isEnemy && neighbor.minDistance < rangeRadius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks at neighbours in melee contact that are not surrendered, retreating or supply. Any
        /// ally there returns false at once; otherwise the result is true if at least one enemy was
        /// found.
        /// </summary>
        public bool CheckForcesSurrender()
        {
            bool flag = false;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (!neighbor.unit.flags[(int)EUnitState.Surrendered])
                {
                    if (!neighbor.unit.flags[(int)EUnitState.Retreating])
                    {
                        if (neighbor.unit.kind != EUnitKind.Supply)
                        {
                            if ((neighbor.inRangeArea & ERange.InMeleeAttackArea) == ERange.InMeleeAttackArea)
                            {
                                if (!neighbor.isEnemy)
                                {
                                    return false;
                                }
                                flag = true;
                            }
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Seeing is defined as being in the neighbour list.
        /// </summary>
        public bool CanSee(UnitModel enemy)
        {
            return !(this.GetNeighbor(enemy) == null);
        }

        public Neighbor GetNeighbor(UnitModel neighbor)
        {
            uint id = neighbor.id;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                if (this.neighbors[i].unit.id == id)
                {
                    return this.neighbors[i];
                }
            }
            return null;
        }

        public int GetNeighborIndex(UnitModel neighbor)
        {
            uint id = neighbor.id;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                if (this.neighbors[i].unit.id == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Enemies in range are ranked by responseDistance and the others by minDistance. The
        /// comparison uses the value for the new candidate's case against the current best.
        /// </summary>
        public Neighbor NearestEnemyInArea(ERange area, bool excludeBlocked = false)
        {
            Neighbor neighbor = null;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor2 = this.neighbors[i];
                if (!excludeBlocked || !neighbor2.isBlocked)
                {
                    if ((neighbor2.inRangeArea & area) == area && neighbor2.isEnemy)
                    {
                        if ((neighbor2.inRangeArea & ERange.InRangeAttackArea) != (ERange)0)
                        {
                            if (neighbor == null || neighbor2.responseDistance < neighbor.responseDistance)
                            {
                                neighbor = neighbor2;
                            }
                        }
                        else if (neighbor == null || neighbor2.minDistance < neighbor.minDistance)
                        {
                            neighbor = neighbor2;
                        }
                    }
                }
            }
            return neighbor;
        }

        /// <summary>
        /// Scores every spotted enemy that is not retreating or surrendered and is in range or
        /// attack-response area, passes the friendly-fire threshold and, when holding, is in the
        /// attack sector. Score is squared distance from this rectangle's centre to the enemy's
        /// rectangle, refreshed every 1–1.2 s, minus arc factor × angleRange × friendly-fire
        /// modifier when not fortified. The lowest score wins. AI-controlled supply units are
        /// ignored.
        /// </summary>
        public Neighbor TheMostVisibleEnemy()
        {
            Neighbor result = null;
            float num = float.MinValue;
            float num2 = (this.kind == EUnitKind.Artillery) ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryFireArcAngleRangeFactor : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fireArcAngleRangeFactor;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (neighbor.isEnemy)
                {
                    if (neighbor.unit.kind != EUnitKind.Supply || !neighbor.unit.IsUnderAIControl)
                    {
                        if (!neighbor.unit.flags[(int)EUnitState.Retreating] && !neighbor.unit.flags[(int)EUnitState.Surrendered])
                        {
                            if (neighbor.unit.flags[(int)EUnitState.VisibleToEnemy])
                            {
                                // While flags[(int)EUnitState.HoldingPosition] is set, only enemies inside the range-attack
                                // sector are considered.
                                if (!this.flags[(int)EUnitState.HoldingPosition] || (neighbor.inRangeArea & ERange.InRangeAttackSector) != (ERange)0)
                                {
                                    if ((neighbor.inRangeArea & (ERange.InRangeAttackArea | ERange.InAttackResponseArea)) != (ERange)0)
                                    {
                                        if (neighbor.mostVisibleEnemyTime + 1f <= RuntimeVars.realtimeSinceStartup)
                                        {
                                            neighbor.distFromCenter = RotatedRect.SqrDistancePointRect(ref this.rect.center, neighbor.unit.rect);
                                            neighbor.mostVisibleEnemyTime = RuntimeVars.realtimeSinceStartup + RandomHelper.Range(0f, 0.2f);
                                        }
                                        float friendlyFireModifier = MonoBehaviourSingleton<UnitManager>.instance.GetFriendlyFireModifier(this, neighbor.unit);
                                        float num3 = (RuntimeVars.playerSide == this.side) ? MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.friendlyFireHoldThreshold : MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.aiFriendlyFireHoldThreshold;
                                        if ((neighbor.inRangeArea & (ERange.InRangeAttackArea | ERange.InResponseArea)) != (ERange)0 && friendlyFireModifier >= num3)
                                        {
                                            float num4 = neighbor.distFromCenter;
                                            if (this.fortification == null)
                                            {
                                                num4 -= num2 * neighbor.angleRange * friendlyFireModifier;
                                            }
                                            if (result == null || num4 < num)
                                            {
                                                num = num4;
                                                result = neighbor;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inclusive: a neighbour exactly at radius is included. Uses the shared pool.
        /// </summary>
        public Neighbor[] UnitsInRadius(float radius)
        {
            int num = 0;
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (neighbor.minDistance <= radius)
                {
                    UnitModel.NeighborsPool[num++] = neighbor;
                }
            }
            UnitModel.NeighborsPool[num] = null;
            return UnitModel.NeighborsPool;
        }

        /// <summary>
        /// Needs every bit of area. InAnyArea accepts any one bit.
        /// </summary>
        public bool InArea(UnitModel neighbor, ERange area)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor2 = this.neighbors[i];
                if (neighbor2.unit.id == neighbor.id)
                {
                    return (neighbor2.inRangeArea & area) == area;
                }
            }
            return false;
        }

        public bool IsBlocked(UnitModel neighbor)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor2 = this.neighbors[i];
                if (neighbor2.unit.id == neighbor.id)
                {
                    return neighbor2.isBlocked;
                }
            }
            return false;
        }

        public bool InAnyArea(UnitModel neighbor, ERange area)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor2 = this.neighbors[i];
                if (neighbor2.unit.id == neighbor.id)
                {
                    return (neighbor2.inRangeArea & area) != (ERange)0;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs every bit of area on a non-retreating ally.
        /// </summary>
        public bool HasNotRetreatingAlliesInArea(ERange area)
        {
            for (int i = 0; i < this.neighborsCount; i++)
            {
                Neighbor neighbor = this.neighbors[i];
                if (!neighbor.unit.flags[(int)EUnitState.Retreating] && !neighbor.isEnemy)
                {
                    if ((neighbor.inRangeArea & area) == area)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches the 64 LOS grids allocated in Init.
        /// </summary>
        private const int MaxGridsCount = 64;

        /// <summary>
        /// The actions this unit started, kept so Idle, Retreat and Kill can cancel or release
        /// them.
        /// </summary>
        public List<IAction> actions;

        public bool lastFrameLoopedAction;

        /// <summary>
        /// One reused two-point list for unmerge paths, overwritten on each request.
        /// </summary>
        private readonly List<Vector2> unmergePoints = new List<Vector2>
        {
            Vector2.zero,
            Vector2.zero
        };

        public RotatedRect unmergeRect = new RotatedRect();

        /// <summary>
        /// The Oblique flag as it was before an unmerge move forced it on.
        /// </summary>
        private bool obliqueStateToRestore;

        public Vector2 unmergerRectScale;

        public float lastHoldTime;

        public string strID;

        public BaseUnitData startData;

        public BaseUnitData currentData;

        public BaseUnitData actualData;

        /// <summary>
        /// Swapped with currentFrameData in StartFrame, so it holds the previous frame's damage.
        /// </summary>
        public UnitModel.FrameData lastFrameData = new UnitModel.FrameData();

        public UnitModel.FrameData currentFrameData = new UnitModel.FrameData();

        public int level;

        protected CorpsController corpsCtrl;

        protected DivisionController divisionCtrl;

        public float heavyDamage;

        public float lightDamage;

        public Transform transform;

        public Dictionary<int, float> frontlinesBlackList = new Dictionary<int, float>();

        public Dictionary<int, float> fortificationBlackList = new Dictionary<int, float>();

        public float maxGroupSpeed;

        public GroupFormation groupFormation;

        private GOAP.Modifier.Morale moraleModifier;

        public GOAP.Modifier.Regiment regimentModifier;

        private Charge chargeModifier;

        protected Reload reloadModifier;

        protected GOAP.Modifier.Aiming aimingModifier;

        protected ArtilleryLimbering limberingModifier;

        protected CavalryDismounting cavalryDismounting;

        public GOAP.Modifier.Fatigue fatigueModifier;

        public UnitView view;

        protected BaseHud hud;

        public bool isSelected;

        /// <summary>
        /// Damage since the last reset, indexed by attack side and attack type. Row 4 holds
        /// collateral damage.
        /// </summary>
        public readonly float[,] damagePerAttackSide = new float[6, 5];

        public readonly LOSGrid[] losGrids = new LOSGrid[64];

        public int losGridsCount;

        public Vector3 massCenter;

        public AppearanceProperties appearance;

        public UnitAIData aiData;

        public EntityProperties entProps;

        public Entity entity;

        public WeaponTemplate weapon;

        public SpecialAbilitiesProperties abilProps;

        public TerrainModifiers.Modifiers currentTerrainModifier = new TerrainModifiers.Modifiers();

        public TerrainModifiers.Modifiers[] terrainModifiers;

        public float lastThreatRelocationTime;

        public float lastThreatTime;

        public Vector3 meleeStartDirection;

        public float moveDistToAttack;

        private float rangeScale = 1f;

        public float arcRange;

        public float effectiveRange;

        public float spottingRange;

        public float stealthRange;

        public float responseRange;

        public float attackResponseRange;

        public float fallbackRange;

        public float chargeRange;

        public float aiRange;

        public float threatRange;

        public float attackCancelTime = float.MaxValue;

        public float altitude;

        public float maxSpeed;

        private Neighbor mostVisibleEnemy;

        private float mostVisibleEnemyTime = float.MinValue;

        /// <summary>
        /// 255 is the not-alive marker that IsAlive and IsValid test.
        /// </summary>
        public int index = 255;

        public float fireArcDegrees;

        public float invFireArcTan;

        public Vector3 dir;

        public float haltTime;

        public UnitModel target;

        public bool targetInAttackRange;

        public float cover;

        private int intHP;

        public bool isViewEnabled;

        private bool enableArrow;

        private bool requestedCancelHold;

        private UnitModel strongestAttacker;

        private bool isAttackArrow;

        public Vector2 placeholderPos;

        public bool canCreateScout;

        private float surrenderProbability;

        private bool isAskedToSurrender;

        public float ammunitionTotalCost;

        public float ammunitionCurrentCost;

        public float ammunitionFireCost;

        public bool isColliderDirty;

        private Vector3 oldPos;

        public bool isTransformDirty;

        private Vector3 oldDir;

        public bool isNameAutomatic;

        public string name;

        public Vector3 position;

        public float rotation;

        public uint id;

        public float hp;

        protected float maxHP;

        public float condition;

        public float morale;

        public float reloadTime;

        public float reloadDuration;

        public EShootType shootType;

        public float aimingTime;

        public float aimingDuration;

        public bool isAiming;

        public float limberingTime;

        public bool enableLimbering;

        public bool isInMove;

        public float totalInflictedDamage;

        /// <summary>
        /// One entry per EUnitState. State and SetState read and write it.
        /// </summary>
        public bool[] flags = new bool[(int)EUnitState.MaxSize];

        public Vector3 bboxCenter;

        public float chargeTime;

        public float invisibleTime;

        public RotatedRect rect = new RotatedRect();

        public RotatedRect uiRect = new RotatedRect();

        public RotatedRect idleRect = new RotatedRect();

        public RotatedRect meleeRect = new RotatedRect();

        public int aliveDots;

        public int renderDots;

        public int dismountDots;

        public int maxDots;

        public Dot[] dots;

        public Dot[] meleeDots;

        public int meleeDotsCount;

        public ESide side;

        public EUnitKind kind;

        public int shootDirection;

        private bool locked;

        public EMovementMode movementMode = EMovementMode.Walk;

        public float efficiency;

        public float melee;

        private readonly float priority;

        public ETerrain terrainID;

        public float passedDist;

        public EFormation formation;

        /// <summary>
        /// Waits here until formationApplyTime passes, then becomes formation.
        /// </summary>
        private EFormation requestedFormation;

        private float formationApplyTime;

        private float reducedStealthTime;

        private GeneralModel nearGeneral;

        private GeneralModelInitData campaignGeneral;

        public Vector2 lineFormationSize;

        public float minDepth;

        /// <summary>
        /// How many non-melee-only units currently target this unit, kept by the Target setter.
        /// </summary>
        public int targetedCount;

        public float keepPosPriority;

        public bool inBounds;

        public float placeholderRadius;

        public Vector3 initialPos;

        public Vector3 initialDir;

        public float dismountingTime;

        public bool enableDismounting;

        public bool isMeleeOnly;

        public Entity.MoraleImpacts moraleImpacts;

        private Fortification fortification;

        public Fortification targetFortification;

        public int shootCount;

        public float commandRadius;

        public SkillData skillData = new SkillData();

        public UnitOfficer officer;

        private float nextTimeToShowLowAmmo;

        private float nextTimeToShowEmpty;

        private float nextTimeToShowExhausted;

        private bool requestHold;

        public bool isMovedToRetreatArea;

        protected bool _isLimbering;

        private float lastTargetSwitchTime;

        private float lastEvasionDirUpdate;

        private Vector3 evasionDir;

        public float[] sortedAngles = new float[12];

        private bool isSurrounded;

        public float lastSurroundedTimeUpdate;

        public int lastRotationIndex = -1;

        private static NavMeshHit tmpHit;

        /// <summary>
        /// Filled by the collider pass. Only the first neighborsCount entries are live.
        /// </summary>
        public readonly Neighbor[] neighbors = new Neighbor[256];

        public int neighborsCount;

        public event System.Action<EMovementMode> OnMovementModeChanged;

        /// <summary>
        /// Shared by all units. Every area query overwrites it and ends its result with null.
        /// </summary>
        private static readonly Neighbor[] NeighborsPool = new Neighbor[256];

        /// <summary>
        /// One line-of-sight cell filled by the terrain manager. It carries an index, a
        /// visible-to-enemy flag and nine visibility factors.
        /// </summary>
        public class LOSGrid
        {
            public int index;

            public bool visibleToEnemy;

            public float visFact00;

            public float visFact10;

            public float visFact20;

            public float visFact01;

            public float visFact11;

            public float visFact21;

            public float visFact02;

            public float visFact12;

            public float visFact22;
        }

        /// <summary>
        /// Damage gathered during one frame, kept in two instances that StartFrame swaps.
        /// </summary>
        public class FrameData
        {
            public void Clear()
            {
                this.damage = 0f;
            }

            public float damage;
        }
    }
}
