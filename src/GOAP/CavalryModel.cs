/*
 * Defines the cavalry brigade, including unit kinds other than Cavalry, which start dismounted
 * with the dismount timer full. It adds a dismounting modifier that follows the same create and
 * destroy order as the other brigade modifiers. The horse speed bonus applies only to the Cavalry
 * kind while it is mounted. The HUD sprite name depends on surrender state and melee damage. Kinds
 * other than Cavalry borrow the sprites of their side's Cavalry entity.
 */
using System;
using System.Collections.Generic;

namespace GOAP
{
    public sealed class CavalryModel : BrigadeModel, IBrigadeDataProvider, ICavalryDataProvider, IUnitDataProvider, Skill.ISkillsList
    {
        public CavalryModel(CavalryModelInitData initData) : base(initData)
        {
            // A unit counts as melee-only when its weapon reaches less than 100. A range of 80
            // sets the flag and a range of 100 does not.
            isMeleeOnly = weapon.effectiveRange < 100;

            // Kinds other than Cavalry start dismounted, the dismount timer full and enabled.
            if (kind != EUnitKind.Cavalry)
            {
                flags[(int)EUnitState.Dismounted] = true;
                dismountingTime = Config.gameSettings.unitSettings.cavalry.dismountDuration;
                enableDismounting = true;
            }
        }

        protected override void CreateModifiers()
        {
            base.CreateModifiers();
            // The dismounting modifier is created after the base modifiers. Destroy releases it
            // and clears the field before the base teardown runs.
            cavalryDismounting = new Modifier.CavalryDismounting(this);
        }

        public override void Destroy()
        {
            cavalryDismounting.Destroy();
            cavalryDismounting = null;

            base.Destroy();
        }

        public override float BaseSpeed
        {
            get
            {
                float result = base.BaseSpeed;

                // The bonus needs the Cavalry kind and neither the Dismounting nor the Dismounted
                // state, so a horse unit loses it as soon as it starts dismounting.
                if (kind == EUnitKind.Cavalry && !State(EUnitState.Dismounting) && !State(EUnitState.Dismounted))
                {
                    result += skillData.horseSpeed;
                }
                return result;
            }
        }

        public override void AddBrigadesTo(List<BrigadeModelInitData> brigades)
        {
            brigades.Add(new CavalryModelInitData(this));
        }

        public override UnitModelInitData CreateInitData()
        {
            return new CavalryModelInitData(this);
        }

        public override Save.Unit.SavedUnit CreateSavedUnit()
        {
            return new Save.Unit.SavedCavalry(this);
        }

        public override string HudSpriteName
        {
            get
            {
                // For a side S the name is "CavalryS", or "capture_CavalryS" when the unit has
                // surrendered, or "CavalrySCarbine" when its melee damage is below
                // shockCavalryThreshold. The surrender check comes first, so a captured unit never
                // gets the Carbine suffix.
                string ret = EUnitKind.Cavalry.ToString() + side.ToString();

                if (State(EUnitState.Surrendered))
                {
                    ret = "capture_" + ret;
                }
                else if (Weapon.meleeDamage < Config.gameSettings.unitSettings.cavalry.shockCavalryThreshold)
                {
                    ret += "Carbine";
                }

                return ret;
            }
        }

        public override EUnitType Type
        {
            get
            {
                return EUnitType.Cavalry;
            }
        }

        public override Entity.Sprites Sprites
        {
            get
            {
                if (kind != EUnitKind.Cavalry)
                {
                    // Other kinds load the entity named by their side plus "Cavalry", so they show
                    // the mounted sprites whatever their own kind is.
                    return global::Entity.Load(entity.properties.side + EUnitKind.Cavalry.ToString()).sprites;
                }
                else
                {
                    return base.Sprites;
                }
            }
        }
    }
}
