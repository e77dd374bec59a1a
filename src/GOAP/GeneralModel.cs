/*
 * Defines the general brigade. It never surrenders, ignores officer damage, has no spawn slots,
 * and is ignored by the goal of losing all brigades on a side. Hold-flag calls go to its HUD when
 * the HUD is a GeneralHud. After each collider update, a valid general makes itself NearGeneral
 * for the allies in its command area. ApplyRadiusSkillsTo gives a unit the morale regeneration
 * bonus, halved for other corps, and the officer's first corps skill.
 */
using System;
using System.Collections.Generic;

namespace GOAP
{
    public sealed class GeneralModel : BrigadeModel, IBrigadeDataProvider, IGeneralDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public float moraleRegenerationBonus;
        public string fullName;

        public GeneralModel(GeneralModelInitData initData) : base(initData)
        {
            moraleRegenerationBonus = initData.moraleRegenerationBonus;
        }

        public override void HoldFlag()
        {
            // The as cast gives null for any other HUD type, and then nothing happens.
            var tempHud = hud as GeneralHud;

            if (tempHud != null)
            {
                tempHud.HoldFlag();
            }
        }

        public override void CancelHoldFlag()
        {
            var tempHud = hud as GeneralHud;

            if (tempHud != null)
            {
                tempHud.CancelHoldFlag();
            }
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new GeneralModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new GeneralModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedGeneral(this);
        }

        public override bool CanSurrender
        {
            get
            {
                return false;
            }
        }

        public override void ApplyOfficerDamage()
        {
        }

        public override void UpdateSprites()
        {
            base.UpdateSprites();
            // The general circle is updated after the base sprites, using the selection state and
            // the bounding-box center.
            view.UpdateGeneralCircle(isSelected, bboxCenter);
        }

        public override bool IgnoreBySideLoseBrigadesMissionGoal
        {
            get
            {
                return true;
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.General;
            }
        }

        public override int SpawnSlotsCount
        {
            get
            {
                return 0;
            }
        }

        public override void AfterCollidersUpdate()
        {
            base.AfterCollidersUpdate();

            // An invalid general assigns itself to no one.
            if (!IsValid)
            {
                return;
            }

            var alliesInArea = AlliesInArea(ERange.InCommandArea);

            // The loop stops at the first null entry of the returned array.
            for (int i = 0; alliesInArea[i] != null; ++i)
            {
                var ally = alliesInArea[i].unit;
                
                // The corps are compared as object references. A general of the same corps
                // replaces any NearGeneral already set, and a general of another corps only fills
                // an empty slot.
                if ((object)ally.Corps == (object)corpsCtrl)
                    ally.NearGeneral = this;
                else if (ally.NearGeneral == null)
                    ally.NearGeneral = this;
            }
        }

        public void ApplyRadiusSkillsTo(UnitModel unit)
        {
            float tempRegenerationMoraleImpact = moraleRegenerationBonus;
            
            if ((object)unit.Corps != (object)corpsCtrl)
            {
                // A bonus of 0.2 becomes 0.1 for a unit of another corps.
                tempRegenerationMoraleImpact *= 0.5f;
            }
            unit.SkillData.regenerationMoraleImpact += tempRegenerationMoraleImpact; 

            // Only the first corps skill is applied, and only when an officer exists and has at
            // least one corps skill.
            if (officer != null && officer.corpsSkills.Count >= 1)
                officer.corpsSkills[0].Apply(unit);
        }

        protected override Precondition.IPrecondition IdlePrecondition
        {
            get
            {
                // Generals always get GeneralIdle, whether or not the AI controls them.
                return Precondition.GeneralIdle.Create(this);
            }
        }
    }
}
