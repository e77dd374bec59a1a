/*
 * Shared base for the brigade-level unit types: artillery, cavalry, general and infantry. It holds
 * a copy of the skill templates, the officer and the scout id. While canCreateScout is true, the
 * scout's numeric id and its "Scout"-suffixed string id count as contained in this brigade.
 * PushBrigade replaces the current actions with a single dummy action, built from a precondition
 * and condition pair that subclasses can override. Damage taken also builds up on the division
 * controller and triggers random rolls that can wound or kill the division officer. Skills apply
 * only up to the unit's level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GOAP
{
    public abstract class BrigadeModel : UnitModel, IBrigadeDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        /// <summary>
        /// The constructor fills a new array element by element, so replacing entries in the init
        /// data's array later does not change this list.
        /// </summary>
        public readonly Skill.Template[] skills;

        /// <summary>
        /// AddContainsId and Contains report this id only while canCreateScout is true.
        /// </summary>
        public uint scoutId;

        protected BrigadeModel(BrigadeModelInitData initData) : base(initData)
        {
            var tempSkillsCount = initData.skills.Length;
            skills = new Skill.Template[tempSkillsCount];

            for (int i = 0; i < tempSkillsCount; i++)
            {
                skills[i] = initData.skills[i];
            }

            officer = initData.officer;
            this.scoutId = initData.scoutId;
        }

        public virtual GOAP.Action.IAction PushBrigade(UnitModel target)
        {
            CancelActions();

            Target = null;
            // The action returned to the caller is the same instance added to actions, so the
            // caller can track the push.
            var tempAction = this.PushBrigadeAction(target);
            this.actions.Add(tempAction);
            return tempAction;
        }

        protected virtual Precondition.IPrecondition PushBrigadePrecondition(UnitModel target)
        {
            return Precondition.PushBrigade.Create(this, target);
        }

        protected virtual Condition.ICondition PushBrigadeCondition
        {
            get
            {
                // There is no completion condition by default, and null is passed to
                // DummyAction.Create; subclasses may supply one.
                return null;
            }
        }

        internal virtual Action.IAction PushBrigadeAction(UnitModel target)
        {
            return Action.DummyAction.Create(this, PushBrigadePrecondition(target), PushBrigadeCondition, true, false);
        }

        protected override Precondition.IPrecondition IdlePrecondition
        {
            get
            {
                // The idle precondition depends on who controls the brigade: AI-controlled
                // brigades get IdleAI and the rest get Idle. This is decided again on every read.
                if (IsUnderAIControl)
                {
                    return Precondition.IdleAI.Create(this);
                }

                return Precondition.Idle.Create(this);
            }
        }

        public override string GetTerrainHint(ETerrain terrain)
        {
            // The key joins the prefix, the terrain value and the unit kind. For example, terrain
            // T and kind K give "Battle/TerrainDescription/TK".
            return I2.Loc.ScriptLocalization.Get("Battle/TerrainDescription/" + terrain + kind);
        }

        public override void AddContainsId(List<uint> ids)
        {
            base.AddContainsId(ids);

            if (canCreateScout)
            {
                ids.Add(this.scoutId);
            }
        }

        public override bool Contains(string targetStrID)
        {
            if (base.Contains(targetStrID))
            {
                return true;
            }

            if (canCreateScout)
            {
                // The scout's string id is this strID with "Scout" appended; an strID of "X"
                // matches "XScout".
                if (targetStrID == this.strID + "Scout")
                {
                    return true;
                }
            }
            return false;
        }

        public override bool Contains(uint brigadeID)
        {
            if (base.Contains(brigadeID))
            {
                return true;
            }

            if (canCreateScout)
            {
                if (this.scoutId == brigadeID)
                {
                    return true;
                }
            }

            return false;
        }

        public override bool CanSurrender
        {
            get
            {
                // A brigade may surrender only while HasUnitsInArea reports nothing in melee
                // attack range.
                return !HasUnitsInArea(ERange.InMeleeAttackArea, false);
            }
        }

        public override void AssignArmyOrder()
        {
            // A captured brigade loses both controllers. Otherwise ArmyOrderController fills them
            // through ref by side and id. The base call runs in both cases.
            if (IsCaptured)
            {
                corpsCtrl = null;
                divisionCtrl = null;
            }
            else
            {
                ArmyOrderController.instance.AssignOrder(side, id, ref corpsCtrl, ref divisionCtrl);
            }
            base.AssignArmyOrder();
        }

        public override float Command
        {
            get { return UnitUtil.CalcCommand(this); }
        }

        public override float MaxCommand
        {
            get { return UnitUtil.CalcMaxCommand(this); }
        }

        public Skill.Template[] Skills
        {
            get { return skills; }
        }

        public override void ApplyOfficerDamage()
        {
            base.ApplyOfficerDamage();

            if (divisionCtrl != null)
            {
                UnitOfficer ofice = divisionCtrl.officer;

                if (ofice != null && !ofice.wounded && !ofice.dead)
                {
                    // This frame's damage is added to the division's shared total, so hits on
                    // every brigade of the division feed the same counter.
                    divisionCtrl.officerDamage += currentFrameData.damage;

                    var checkDam = UnitPreference.instance.lossesPerDivisionOfficerDieCheck;

                    // Each full checkDam of built-up damage gives one roll, and the remainder
                    // carries over. The comparison is strict: with checkDam 100, a total of 250
                    // gives two rolls and leaves 50, while 200 gives one roll and leaves 100.
                    while (divisionCtrl.officerDamage > checkDam)
                    {
                        divisionCtrl.officerDamage -= checkDam;

                        // This is a two-stage roll. The first test decides whether the officer is
                        // hit at all, and the second chooses killed over wounded, so the chance of
                        // a kill per roll is the product of the two probabilities.
                        if (UnityEngine.Random.value < UnitPreference.instance.divisionOfficerDamagedProbability)
                        {
                            if (UnityEngine.Random.value < UnitPreference.instance.divisionOfficerKilledProbability)
                                divisionCtrl.KillOfficer(this);
                            else
                                divisionCtrl.WoundOfficer(this);
                        }
                    }
                }
            }
        }

        protected override void ApplySkills()
        {
            base.ApplySkills();
            // Only the first min(skills.Length, level) skills apply. Level 2 with four skills
            // applies skills 0 and 1, and level 0 applies none.
            int tempSkillsCount = Mathf.Min(skills.Length, level);
            for (int i = 0; i < tempSkillsCount; i++)
            {
                skills[i].Apply(this);
            }
        }
    }
}
