/*
 * Defines a brigade variant that differs from BrigadeModel only in its reported type, Skirmisher,
 * and in building SkirmisherModelInitData and SavedSkirmisher records when copied or saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GOAP
{
    public sealed class SkirmisherModel : BrigadeModel, IBrigadeDataProvider, ISkirmisherDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public SkirmisherModel(SkirmisherModelInitData initData) : base(initData)
        {
        }

        /// <summary>
        /// Appends a new record on each call, so two calls add two entries.
        /// </summary>
        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new SkirmisherModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new SkirmisherModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedSkirmisher(this);
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Skirmisher;
            }
        }
    }
}
