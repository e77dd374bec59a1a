/*
 * Models an armored train as a battle unit whose visibility, damage intake and command values are
 * overridden, and which tracks progress toward a target position. UpdateModifiers with init set to
 * true must run before any visibility change, since it fills the renderer array that RenderAlpha
 * toggles; every call also recomputes the spotting-based ranges. Only artillery damages the train,
 * it cannot surrender, it reports that AI may not control it, and it is cut from corps and
 * division command. trainView is driven from CheckGlobalActions and is told about Kill and Destroy
 * before the base class.
 */
using System;
using UnityEngine;

namespace GOAP
{
    public sealed class TrainModel : UnitModel, ITrainDataProvider, IUnitDataProvider
    {
        public TrainModel(TrainModelInitData initData) : base(initData)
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
                return GOAP.Precondition.TrainIdle.Create(this);
            }
        }

        public override void Kill()
        {
            // trainView must be assigned before the model is killed; the view is told first, then
            // the base.
            this.trainView.Kill();
            base.Kill();
        }

        public override void Destroy()
        {
            this.trainView.Destroy();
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
            "ARMORED TRAIN",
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
            return new TrainModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedTrain(this);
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
            this.isColliderDirty = true;
            if (init)
            {
                this.renderers = base.transform.GetComponentsInChildren<UnityEngine.Renderer>();
                // Player-side or spotted trains start visible, and all others start hidden.
                if (this.side == RuntimeVars.playerSide || this.flags[(int)EUnitState.VisibleToEnemy])
                {
                    this.RenderAlpha = 1f;
                }
                else
                {
                    this.RenderAlpha = 0f;
                }
            }
            // Spotting range is the entity value plus the skill bonus, scaled by the battle
            // multiplier when a battle is active; the threat, fallback and charge ranges are each
            // their own modifier times that spotting range.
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
            // A dead train stays visible; here that depends on CurrentState, not on hit points.
            if (this.side == RuntimeVars.playerSide || this.flags[(int)EUnitState.VisibleToEnemy] || this.CurrentState == ETrainState.Dead)
            {
                if (this.renderAlpha < 1f)
                {
                    // Any positive frame time snaps alpha to 1 through the setter; a zero frame
                    // time leaves the train hidden for this update.
                    this.RenderAlpha = this.renderAlpha + RuntimeVars.deltaRealTime;
                }
            }
            else if (this.renderAlpha > 0f)
            {
                this.RenderAlpha = 0f;
            }
        }

        public override void UpdateHUD()
        {
            if (this.hud != null)
            {
                // The HUD follows only the VisibleToEnemy state, so even a player-side train keeps
                // its HUD hidden until that state is set.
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
            // Non-artillery attackers cause no damage at all; the same filter guards collateral
            // damage below.
            if (attacker.Kind != EUnitKind.Artillery)
            {
                return;
            }
            base.DoDamage(d, attackSide, attackType, attacker);
        }

        public override void DoCollateralDamage(float d, GOAP.UnitModel attacker, EAttackType attackType)
        {
            if (attacker.Kind != EUnitKind.Artillery)
            {
                return;
            }
            base.DoCollateralDamage(d, attacker, attackType);
        }

        public override void CheckGlobalActions()
        {
            // Replaces the base global actions entirely: each call only advances trainView, so the
            // view must be assigned before updates begin.
            this.trainView.ManualUpdate();
        }

        public override void AssignArmyOrder()
        {
            // Both controller links are cleared on every call, so the train never stays attached
            // to a corps or division.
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
                return "Train" + this.side;
            }
        }

        public override bool CanBeControlledByAi
        {
            get
            {
                return false;
            }
        }

        public override float Command
        {
            get
            {
                // The cast selects the train overload of the command calculation.
                return UnitUtil.CalcCommand((ITrainDataProvider)this);
            }
        }

        public override float MaxCommand
        {
            get
            {
                return UnitUtil.CalcMaxCommand((ITrainDataProvider)this);
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Train;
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
                // Values are snapped to 0 or 1, and the enabled state is computed once and then
                // applied to every renderer.
                if (value > 0f)
                {
                    this.renderAlpha = 1f;
                }
                else
                {
                    this.renderAlpha = 0f;
                }
                bool enabled = this.renderAlpha > 0f;
                for (int i = this.renderers.Length - 1; i >= 0; i--)
                {
                    this.renderers[i].enabled = enabled;
                }
            }
        }

        public ETrainState CurrentState { get; set; }

        public float LeftPersent
        {
            get
            {
                // Divides base.SqrDistance to targetPos by startDistanceSqr, which must be set to
                // a positive value first. If both are squared distances, a train 50 units from a
                // target that began 100 away gives 2500 / 10000 = 0.25, not 0.5.
                return base.SqrDistance(this.targetPos) / this.startDistanceSqr;
            }
        }

        private float inputDamageModifier;

        private float renderAlpha;

        private UnityEngine.Renderer[] renderers;

        public Vector2 targetPos;

        public float startDistanceSqr;

        public TrainView trainView;
    }
}
