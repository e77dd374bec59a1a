/*
 * Declares an empty InfantryActions class and the infantry brigade. The brigade can split off a
 * scout built from a snapshot of its own state, and saves and init data use the infantry-specific
 * types.
 */
using System;
using System.Collections.Generic;

namespace GOAP
{
    /// <summary>
    /// This class has no members.
    /// </summary>
    public class InfantryActions
    {

    }

    public sealed class InfantryModel : BrigadeModel, IBrigadeDataProvider, IInfantryDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public InfantryModel(InfantryModelInitData initData) : base(initData)
        {
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new InfantryModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new InfantryModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedInfantry(this);
        }

        public override void CreateScout()
        {
            var tempBrigadeInitData = new InfantryModelInitData(this);
            // The scout's init data comes from a fresh snapshot of this brigade, and SubScout
            // takes the scout's share from that data.
            var tempScoutInitData = new ScoutModelInitData(tempBrigadeInitData);
            SubScout(tempScoutInitData);

            // With the flag cleared, BrigadeModel's AddContainsId and Contains stop counting
            // scoutId as part of this brigade.
            canCreateScout = false;
            var tempScout = (ScoutModel)UnitManager.instance.CreateUnit(tempScoutInitData);
            // The scout starts with this brigade's reload progress as a fraction.
            tempScout.StartReload(reloadTime / reloadDuration);
            tempScout.MoveAfterPop(this);
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Infantry;
            }
        }
    }
}
