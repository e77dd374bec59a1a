/*
 * Models an armored ship as a battle unit whose visibility, damage intake, hint text and command
 * values differ from the shared UnitModel behaviour. UpdateModifiers with init set to true must
 * run first: it collects the child renderers that RenderAlpha toggles and sets the starting
 * visibility, and every call recomputes the spotting-based ranges. Each sprite update then shows
 * or hides those renderers and drives shipView, which is also told about Kill and Destroy before
 * the base class. Copying and saving go through ShipModelInitData and SavedShip, and the ship is
 * restored on load but reports that it cannot move on to the next mission.
 */
namespace GOAP
{
    /// <summary>
    /// Ship unit. It stays hidden from the opposing side unless VisibleToEnemy is set, takes damage only
    /// from artillery, cannot surrender and is detached from corps and division command.
    /// </summary>
    public sealed class ShipModel : UnitModel, IShipDataProvider, IUnitDataProvider
    {
        public ShipModel(ShipModelInitData initData) : base(initData)
        {
            this.inputDamageModifier = initData.inputDamageModifier;
        }

        protected override GOAP.Precondition.IPrecondition RangeAttackPrecondition()
        {
            return null;
        }

        protected override GOAP.Condition.ICondition RangeAttackCondition(GOAP.UnitModel target)
        {
            return GOAP.Condition.UnitNotValid.Create(target);
        }

        protected override GOAP.Precondition.IPrecondition IdlePrecondition
        {
            get
            {
                return GOAP.Precondition.ShipIdle.Create(this);
            }
        }

        /// <summary>
        /// shipView must be assigned before this runs; the view is told first and the base kill
        /// follows.
        /// </summary>
        public override void Kill()
        {
            this.shipView.Kill();
            base.Kill();
        }

        public override void Destroy()
        {
            this.shipView.Destroy();
            base.Destroy();
        }

        public override string GetHint()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            // Yields the fixed title, then weapon, then morale and fatigue joined by a semicolon,
            // then cover, each after a newline and one space, and finally the move state after a
            // bare newline.
            stringBuilder.Append(string.Format("{0}\n {1}\n {2};{3}\n {4}\n{5}", new object[]
            {
            "IRONCLAD",
            base.GetWeapon(),
            base.GetMorale(this.Morale),
            base.GetFatigue(this.Condition),
            base.GetCover(this.Cover),
            base.GetMoveState()
            }));
            return stringBuilder.ToString();
        }

        public override string GetTerrainHint(ETerrain terrain)
        {
            return null;
        }

        public override UnitModelInitData CreateInitData()
        {
            return new ShipModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedShip(this);
        }

        public override bool RestoreOnLoad
        {
            get
            {
                return true;
            }
        }

        public override bool CanTransitToNextMission
        {
            get
            {
                return false;
            }
        }

        public override void UpdateModifiers(bool init)
        {
            // The collider is marked for rebuilding on every call, not only on init.
            this.isColliderDirty = true;
            if (init)
            {
                // Renderers are gathered only here; the RenderAlpha setter loops over this array,
                // so setting alpha before an init call would find no array.
                this.renderers = base.transform.GetComponentsInChildren<UnityEngine.Renderer>();
                // Player-side units and units with VisibleToEnemy start fully shown, and all others start
                // hidden.
                if (this.side == RuntimeVars.playerSide || this.flags[(int)EUnitState.VisibleToEnemy])
                {
                    this.RenderAlpha = 1f;
                }
                else
                {
                    this.RenderAlpha = 0f;
                }
            }
            // Example: an entity range of 300 plus skill spotting of 20 gives 320, a battle
            // multiplier of 1.5 makes 480, and a threat modifier of 0.5 then gives a threat range
            // of 240. With no active battle the multiplier step is skipped.
            this.spottingRange = (float)this.entity.spottingRange + this.skillData.spotting;
            if (BattleLogic.instance != null)
            {
                this.spottingRange *= BattleLogic.instance.spottingRangeMultiplier;
            }
            this.threatRange = this.spottingRange * this.entProps.rangeSettings.threatRangeModifier;
            this.fallbackRange = this.spottingRange * this.entProps.rangeSettings.fallbackRangeModifier;
            this.chargeRange = this.spottingRange * this.entProps.rangeSettings.chargeRangeModifier;
        }

        public override void UpdateSprites()
        {
            // A ship with hp at or below zero is shown as well, whatever its side or spotted
            // state.
            if (this.side == RuntimeVars.playerSide || this.flags[(int)EUnitState.VisibleToEnemy] || this.hp <= 0f)
            {
                if (this.renderAlpha < 1f)
                {
                    // Adding any positive frame time makes the setter snap alpha straight to 1, so
                    // the ship appears in one step; a zero frame time leaves it hidden for this
                    // update.
                    this.RenderAlpha = this.renderAlpha + RuntimeVars.deltaRealTime;
                }
            }
            else if (this.renderAlpha > 0f)
            {
                this.RenderAlpha = 0f;
            }
            // The view is updated on every call, whether the ship is shown or hidden.
            this.shipView.ManualUpdate();
        }

        public override void UpdateHUD()
        {
            // The HUD follows only the VisibleToEnemy state, not the side, so even a player-side
            // ship keeps its HUD hidden until that state is set.
            if (this.hud != null)
            {
                if (base.State(EUnitState.VisibleToEnemy))
                {
                    this.hud.Show();
                    return;
                }
                this.hud.Hide();
            }
        }

        public override bool CanSurrender
        {
            get
            {
                return false;
            }
        }

        public override void DoDamage(float d, EAttackSide attackSide, EAttackType attackType, GOAP.UnitModel attacker)
        {
            if (attacker.Kind != EUnitKind.Artillery)
            {
                return;
            }
            base.DoDamage(d, attackSide, attackType, attacker);
        }

        public override void DoCollateralDamage(float d, GOAP.UnitModel attacker, EAttackType attackType)
        {
            // Collateral hits follow the same artillery-only rule as direct damage.
            if (attacker.Kind != EUnitKind.Artillery)
            {
                return;
            }
            base.DoCollateralDamage(d, attacker, attackType);
        }

        /// <summary>
        /// Left empty, so the base class's global actions never run for a ship.
        /// </summary>
        public override void CheckGlobalActions()
        {
        }

        public override void AssignArmyOrder()
        {
            this.corpsCtrl = null;
            this.divisionCtrl = null;
        }

        public override float InputDamageModifier
        {
            get
            {
                return this.inputDamageModifier;
            }
        }

        public override bool IgnoreBySideLoseBrigadesMissionGoal
        {
            get
            {
                return true;
            }
        }

        public override string HudSpriteName
        {
            get
            {
                // The side value is appended to the name, giving one sprite name per side.
                return "Ironclad" + this.side;
            }
        }

        public override float Command
        {
            get
            {
                // The cast selects the ship overload of the command calculation.
                return UnitUtil.CalcCommand((IShipDataProvider)this);
            }
        }

        public override float MaxCommand
        {
            get
            {
                return UnitUtil.CalcMaxCommand((IShipDataProvider)this);
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Ship;
            }
        }

        public override bool DisplayInUnitsList
        {
            get
            {
                return false;
            }
        }

        public float RenderAlpha
        {
            get
            {
                return this.renderAlpha;
            }
            set
            {
                // Any positive value becomes 1 and anything else 0, so alpha is never fractional;
                // renderers are enabled exactly when it is 1.
                if (value > 0f)
                {
                    this.renderAlpha = 1f;
                }
                else
                {
                    this.renderAlpha = 0f;
                }
                for (int i = this.renderers.Length - 1; i >= 0; i--)
                {
                    this.renderers[i].enabled = (this.renderAlpha > 0f);
                }
            }
        }

        private float inputDamageModifier;

        private float renderAlpha;

        private UnityEngine.Renderer[] renderers;

        public float progress;

        public ShipView shipView;
    }
}
