/*
 * Defines the artillery brigade. It builds on the shared brigade model and adds a limbering
 * modifier, which is created in CreateModifiers and released in Destroy before the base teardown.
 * Shutter drops the view's guns and then runs the brigade shutdown. Init data and saves are always
 * produced as their artillery-specific types, so a rebuilt or reloaded unit keeps its type.
 * Artillery never surrenders.
 */
using System;
using System.Collections.Generic;

namespace GOAP
{
    public sealed class ArtilleryModel : BrigadeModel, IArtilleryDataProvider, IBrigadeDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public ArtilleryModel(ArtilleryModelInitData initData) : base(initData)
        {
        }

        public override void Shutter()
        {
            view.DropGuns();
            base.Shutter();
        }

        protected override void CreateModifiers()
        {
            base.CreateModifiers();
            // The modifier is created after the base modifiers. Destroy calls
            // limberingModifier.Destroy without a null check, so CreateModifiers must have run
            // before Destroy.
            limberingModifier = new Modifier.ArtilleryLimbering(this);
        }

        public override void Destroy()
        {
            // The artillery modifier is released and the field cleared before the base teardown
            // runs.
            limberingModifier.Destroy();
            limberingModifier = null;

            base.Destroy();
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new ArtilleryModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new ArtilleryModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedArtillery(this);
        }

        public override bool CanSurrender
        {
            get
            {
                // This overrides the brigade rule, which allows surrender when no units are in
                // melee range, so artillery never surrenders whatever is near it.
                return false;
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Artillery;
            }
        }

        /// <summary>
        /// Starts limbering at once. It marks the unit Limbering and Limbered, sets the timer from
        /// artilleryUnloadDuration, switches to run mode and unloads the current reload.
        /// </summary>
        public void StartInstantLimbering()
        {
            _isLimbering = true;
            flags[(int)EUnitState.Limbering] = true;
            flags[(int)EUnitState.Limbered] = true;
            
            limberingTime = UnitPreference.instance.specialModifiers.artilleryUnloadDuration;
            enableLimbering = true;
            MovementMode = EMovementMode.Run;
            regimentModifier.StartLimbering(true);
            reloadModifier.Unload();
        }
    }
}
