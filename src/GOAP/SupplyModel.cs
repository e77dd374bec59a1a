/*
 * Models a supply brigade that refills the ammunition of nearby allies from a finite stock. Each
 * UpdateStat call scans allies in the response area, filters them with CanSupply, which the two
 * supply-mode flags control, and moves ammunition out of currentSupplyCost into each unit until
 * the stock or the unit's shortfall runs out. Once the stock is empty, a player-controlled unit
 * gets a throttled HUD notice, and an AI-controlled one is sent to the retreat area by
 * CheckGlobalActions. Creating the battle HUD switches both supply modes on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
    public sealed class SupplyModel : BrigadeModel, IBrigadeDataProvider, ISupplyDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public SupplyModel(SupplyModelInitData initData) : base(initData)
        {
            this.currentSupplyCost = initData.currentSupplyCost;
            this.maxSupplyCost = initData.maxSupplyCost;
            this.supplyPerSecond = initData.supplyPerSecond;
            // The first empty-stock notice can appear no sooner than two real-time seconds after
            // construction.
            this.nextTimeToShowEmpty = RuntimeVars.realtimeSinceStartup + 2f;
            this.responseRange = initData.commandRadius;
        }

        public bool SupplyInfantry
        {
            get
            {
                return this.flags[(int)EUnitState.SupplyInfantry];
            }
            set
            {
                // This only acts on a real change. The flag is stored before the HUD update so the
                // check of SupplyArtillery compares against the new state. Hold fire is shown only
                // when both supply modes are off.
                if (this.flags[(int)EUnitState.SupplyInfantry] != value)
                {
                    // Any mode change drops the active supply target, and a unit whose Idle flag
                    // is set runs the base idle step again.
                    this.isSupplyTargetActive = false;
                    if (this.flags[(int)EUnitState.Idle])
                    {
                        base.Idle();
                    }
                    this.flags[(int)EUnitState.SupplyInfantry] = value;
                    UnitHud unitHud = this.hud as UnitHud;
                    if (unitHud != null)
                    {
                        if (this.flags[(int)EUnitState.SupplyInfantry])
                        {
                            unitHud.SupplyInfantryFlag();
                            if (!this.flags[(int)EUnitState.SupplyArtillery])
                            {
                                unitHud.CancelHoldFireFlag();
                            }
                        }
                        else
                        {
                            unitHud.CancelSupplyInfantry();
                            if (!this.flags[(int)EUnitState.SupplyArtillery])
                            {
                                unitHud.HoldFireFlag();
                            }
                        }
                    }
                }
            }
        }

        public bool SupplyArtillery
        {
            get
            {
                return this.flags[(int)EUnitState.SupplyArtillery];
            }
            set
            {
                if (this.flags[(int)EUnitState.SupplyArtillery] != value)
                {
                    this.isSupplyTargetActive = false;
                    if (this.flags[(int)EUnitState.Idle])
                    {
                        base.Idle();
                    }
                    this.flags[(int)EUnitState.SupplyArtillery] = value;
                    UnitHud unitHud = this.hud as UnitHud;
                    if (unitHud != null)
                    {
                        if (this.flags[(int)EUnitState.SupplyArtillery])
                        {
                            unitHud.SupplyArtilleryFlag();
                            if (!this.flags[(int)EUnitState.SupplyInfantry])
                            {
                                unitHud.CancelHoldFireFlag();
                            }
                        }
                        else
                        {
                            unitHud.CancelSupplyArtillery();
                            if (!this.flags[(int)EUnitState.SupplyInfantry])
                            {
                                unitHud.HoldFireFlag();
                            }
                        }
                    }
                }
            }
        }

        protected override void CreateBattleHud()
        {
            base.CreateBattleHud();
            // Runs after the base call so the HUD exists for the setters. Artillery goes first: if
            // infantry is still off it shows the artillery flag and cancels hold fire, and the
            // infantry setter then only adds its own flag. A flag that is already true is left
            // alone and triggers no HUD call.
            this.SupplyArtillery = true;
            this.SupplyInfantry = true;
        }

        public override bool RetreatOverCondition
        {
            get
            {
                // Stays true while any stock remains; CheckGlobalActions uses its negation to
                // trigger a retreat.
                return this.currentSupplyCost > 0f;
            }
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new SupplyModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new SupplyModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedSupply(this);
        }

        public override void UpdateStat(float dLevelTime)
        {
            base.UpdateStat(dLevelTime);
            Neighbor[] allies = base.AlliesInArea(ERange.InResponseArea);
            int index = -1;
            // Amount per weapon for this step: the stock pays it once per weapon and per fire
            // cost, while the unit's ammunition gains it once per fire cost.
            float supplyAmount = this.supplyPerSecond * dLevelTime;
            // The index starts at -1 so the first test reads entry 0, and the loop stops at the
            // first null entry. Allies are served in array order, so earlier ones can use up the
            // stock before later ones get any.
            while (allies[++index] != null)
            {
                UnitModel unit = allies[index].unit;
                if (this.CanSupply(unit.kind))
                {
                    float missingAmmo = unit.ammunitionTotalCost - unit.ammunitionCurrentCost;
                    if (missingAmmo > 0f)
                    {
                        float amount = supplyAmount;
                        // Example: supplyPerSecond 2 and a step of 0.5 give 1; with 10 weapons and
                        // a fire cost of 3 the charge would be 30, more than a stock of 20, so the
                        // amount becomes 20 / 30, about 0.667.
                        if (amount * (float)unit.WeaponCount * unit.ammunitionFireCost > this.currentSupplyCost)
                        {
                            amount = this.currentSupplyCost / ((float)unit.WeaponCount * unit.ammunitionFireCost);
                        }
                        // Continuing with a shortfall of 1.5: 0.667 * 3 = 2 exceeds it, so the
                        // amount becomes 0.5, the stock drops by 15 to 5, and the unit gains
                        // exactly 1.5.
                        if (amount * unit.ammunitionFireCost > missingAmmo)
                        {
                            amount = missingAmmo / unit.ammunitionFireCost;
                        }
                        // When stock remains but the clamped amount is not positive, the stock is
                        // set to zero and nothing is transferred.
                        if (this.currentSupplyCost > 0f && amount <= 0f)
                        {
                            this.currentSupplyCost = 0f;
                        }
                        else
                        {
                            this.currentSupplyCost -= amount * (float)unit.WeaponCount * unit.ammunitionFireCost;
                            unit.ammunitionCurrentCost += amount * unit.ammunitionFireCost;
                        }
                    }
                }
            }
            // Only units outside AI control get the notice, and only once the cooldown time has
            // passed; the next notice is then held back by the preference delay.
            if (!this.IsUnderAIControl && this.currentSupplyCost <= 0f && this.nextTimeToShowEmpty < RuntimeVars.realtimeSinceStartup)
            {
                base.SendBattleHudMessage("ShowEmptySupplyNotification");
                this.nextTimeToShowEmpty = RuntimeVars.realtimeSinceStartup + MonoBehaviourSingleton<UnitPreference>.instance.supplyEmptyDelay;
            }
        }

        public bool CanSupply(EUnitKind targetKind)
        {
            // Generals and other supply units are never refilled. Artillery depends on
            // SupplyArtillery, and every other kind on SupplyInfantry.
            if (targetKind == EUnitKind.General || targetKind == EUnitKind.Supply)
            {
                return false;
            }
            if (targetKind == EUnitKind.Artillery)
            {
                if (!this.SupplyArtillery)
                {
                    return false;
                }
            }
            else if (!this.SupplyInfantry)
            {
                return false;
            }
            return true;
        }

        public override void UpdateSprites()
        {
            base.UpdateSprites();
            // The general circle is drawn after the base sprite update, using the selection state
            // and the box center.
            this.view.UpdateGeneralCircle(this.isSelected, this.bboxCenter);
        }

        public override void CheckGlobalActions()
        {
            // Under AI control, a unit that is out of stock and not yet retreating is ordered to
            // the retreat area, and the base global actions are skipped for that call.
            if (this.IsUnderAIControl && !base.State(EUnitState.Retreating) && !this.RetreatOverCondition)
            {
                Planner.instance.MoveToRetreatArea(this, MonoBehaviourSingleton<TerrainModifiersManager>.instance.RetreatAreaTarget(this), false);
                return;
            }
            base.CheckGlobalActions();
        }

        public override bool IgnoreBySideLoseBrigadesMissionGoal
        {
            get
            {
                return true;
            }
        }

        public override int Stars
        {
            get
            {
                return 0;
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Supply;
            }
        }

        public override int SpawnSlotsCount
        {
            get
            {
                return 0;
            }
        }

        public float CurrentSupplyCost
        {
            get
            {
                return this.currentSupplyCost;
            }
        }

        public float MaxSupplyCost
        {
            get
            {
                return this.maxSupplyCost;
            }
        }

        protected override GOAP.Precondition.IPrecondition IdlePrecondition
        {
            get
            {
                return GOAP.Precondition.SupplyIdle.Create(this);
            }
        }

        /// <summary>
        /// Cleared by either supply-mode setter whenever its flag changes.
        /// </summary>
        public bool isSupplyTargetActive;

        /// <summary>
        /// Drained by UpdateStat; at zero or below it ends RetreatOverCondition and allows the
        /// empty notice.
        /// </summary>
        public float currentSupplyCost;

        public float maxSupplyCost;

        public float supplyPerSecond;

        public Vector3 supplyTargetPoint;

        private float nextTimeToShowEmpty;
    }
}
