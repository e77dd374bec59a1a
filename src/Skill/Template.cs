/*
 * Defines a skill asset that adds bonuses to a unit's skill data. Apply first checks the unit's
 * kind against the asset's kind filter, then runs each Bonus in array order. Each bonus picks an
 * add or a multiply rule, reads a base value from the unit's current data, entity, weapon, terrain
 * cover or command radius, and adds the result to the matching SkillData field. Every result is
 * added with +=, so several bonuses on one property stack rather than replace one another.
 */
using System;
using UnityEngine;
using I2.Loc;

namespace Skill
{
    [CreateAssetMenu(fileName = "Skill", menuName = "Asset/Skill")]
    public sealed class Template : PathAsset
    {
        public Sprite image;

        [SerializeField]
        LocalizedString textName;

        [SerializeField]
        LocalizedString textDescription;

        public EUnitKind kind = EUnitKind.Any;
        /// <summary>
        /// Applied in array order by Apply.
        /// </summary>
        public Bonus[] bonuses;

        #region API

        public void Apply(IUnitDataProvider unit)
        {
            // A unit whose kind does not match the filter gets none of the bonuses.
            if (!EUnitKindUtil.Contains(kind, unit.Kind))
                return;

            for (var i = 0; i < bonuses.Length; i++)
                bonuses[i].Apply(unit);
        }

        #endregion

        /// <summary>
        /// LocalizedString converts implicitly to string for these read-only texts.
        /// </summary>
        public string Name { get { return textName; } }
        public string Description { get { return textDescription; } }

        /// <summary>
        /// Selects which unit value a Bonus changes. Each member maps to one SkillData field in
        /// Bonus.Apply, except SolidAndShellDamage, which changes two.
        /// </summary>
        public enum EProperty
        {
            Stamina,
            Efficiency,
            Melee,
            Firearms,
            Morale,
            Stealth,
            Spotting,
            Reload,
            EffectiveRange,
            Cover,
            Accuracy,
            GetMeleeDamageMoraleImpact,
            GetSmallArmsDamageMoraleImpact,
            Ammo,
            RotationSpeed,
            CanisterDamage,
            SolidAndShellDamage,
            HorseSpeed,
            ChargeDamage,
            MoveSpeed,
            Experience,
            CommandRadius,
        }

        /// <summary>
        /// With Append the impact is added as is. With Multiply, the base value times the impact is
        /// added.
        /// </summary>
        public enum EMechanic
        {
            Append,
            Multiply,
        }

        /// <summary>
        /// Shared signature of the two mechanics, so Apply chooses the rule once and uses it for
        /// any property.
        /// </summary>
        delegate float MechanicDelegate(float startValue, float impact);

        [Serializable]
        public struct Bonus
        {
            public EProperty property;
            public EMechanic mechanic;
            /// <summary>
            /// The amount added with Append, or the fraction of the base added with Multiply; for
            /// example, 0.1 adds 10 percent.
            /// </summary>
            public float impact;

            #region Apply

            /// <summary>
            /// Created once and shared by every Bonus, so Apply builds no delegate per call.
            /// </summary>
            static MechanicDelegate appendDelegate = new MechanicDelegate(AppendMechanic);
            static MechanicDelegate multiplyDelegate = new MechanicDelegate(MiltiplyMechanic);

            internal void Apply(IUnitDataProvider unit)
            {
                MechanicDelegate mechanicDelegate;
                // A mechanic value outside the enum, such as a bad serialized number, throws
                // before any field changes.
                if (mechanic == EMechanic.Append)
                    mechanicDelegate = appendDelegate;
                else if (mechanic == EMechanic.Multiply)
                    mechanicDelegate = multiplyDelegate;
                else
                    throw new Exception("Unknown mechanic " + mechanic);

                // Each branch passes its property's base value to the chosen mechanic. For
                // example, Multiply with impact 0.2 on a StaminaClamped of 50 adds 10 to
                // bonusData.stamina. Accuracy uses the midpoint of randLow and randHi, so 0.6 and
                // 1.0 give a base of 0.8. Experience uses a base of 1, so Multiply adds the impact
                // itself.
                if (property == EProperty.Stamina)
                    unit.SkillData.bonusData.stamina += mechanicDelegate(unit.CurrentData.StaminaClamped, impact);
                else if (property == EProperty.Efficiency)
                    unit.SkillData.bonusData.efficiency += mechanicDelegate(unit.CurrentData.EfficiencyClamped, impact);
                else if (property == EProperty.Melee)
                    unit.SkillData.bonusData.melee += mechanicDelegate(unit.CurrentData.MeleeClamped, impact);
                else if (property == EProperty.Firearms)
                    unit.SkillData.bonusData.firearms += mechanicDelegate(unit.CurrentData.FirearmsClamped, impact);
                else if (property == EProperty.Morale)
                    unit.SkillData.bonusData.morale += mechanicDelegate(unit.CurrentData.MoraleClamped, impact);
                else if (property == EProperty.Stealth)
                    unit.SkillData.stealth += mechanicDelegate(unit.Entity.stealthRange, impact);
                else if (property == EProperty.Spotting)
                    unit.SkillData.spotting += mechanicDelegate(unit.Entity.spottingRange, impact);
                else if (property == EProperty.Reload)
                    unit.SkillData.baseReload += mechanicDelegate(unit.Weapon.baseReload, impact);
                else if (property == EProperty.EffectiveRange)
                    unit.SkillData.effectiveRange += mechanicDelegate(unit.Weapon.effectiveRange, impact);
                else if (property == EProperty.Cover)
                    unit.SkillData.cover += mechanicDelegate(unit.TerrainCover, impact);
                else if (property == EProperty.Accuracy)
                    unit.SkillData.accuracy += mechanicDelegate((unit.Weapon.randLow + unit.Weapon.randHi) * 0.5f, impact);
                else if (property == EProperty.GetMeleeDamageMoraleImpact)
                    unit.SkillData.getMeleeDamageMoraleImpact += mechanicDelegate(unit.Entity.moraleImpacts.getMeleeDamage, impact);
                else if (property == EProperty.GetSmallArmsDamageMoraleImpact)
                    unit.SkillData.getSmallArmsDamageMoraleImpact += mechanicDelegate(unit.Entity.moraleImpacts.getSmallArmsDamage, impact);
                else if (property == EProperty.Ammo)
                    unit.SkillData.ammunitionTotalCost += mechanicDelegate(unit.Weapon.ammoCost, impact);
                else if (property == EProperty.RotationSpeed)
                    unit.SkillData.rotationSpeed += mechanicDelegate(unit.Entity.properties.rotationSpeedDegrees, impact);
                else if (property == EProperty.CanisterDamage)
                    unit.SkillData.canisterDamage += mechanicDelegate(unit.Weapon.damage, impact);
                else if (property == EProperty.SolidAndShellDamage)
                {
                    // Both damage fields use the same weapon damage as their base, so one bonus
                    // adds the same amount to each.
                    unit.SkillData.solidDamage += mechanicDelegate(unit.Weapon.damage, impact);
                    unit.SkillData.shellDamage += mechanicDelegate(unit.Weapon.damage, impact);
                }
                else if (property == EProperty.HorseSpeed)
                    unit.SkillData.horseSpeed += mechanicDelegate(unit.Entity.properties.speed, impact);
                else if (property == EProperty.ChargeDamage)
                    unit.SkillData.chargeDamage += mechanicDelegate(unit.Weapon.meleeDamage, impact);
                else if (property == EProperty.MoveSpeed)
                    unit.SkillData.moveSpeed += mechanicDelegate(unit.Entity.properties.speed, impact);
                else if (property == EProperty.Experience)
                    unit.SkillData.experience += mechanicDelegate(1f, impact);
                else if (property == EProperty.CommandRadius)
                    unit.SkillData.commandRadius += mechanicDelegate(unit.CommandRadius, impact);
                else
                    throw new Exception("Unknown property " + property);
            }

            /// <summary>
            /// Ignores the base value: Append adds the impact itself.
            /// </summary>
            static float AppendMechanic(float startValue, float impact)
            {
                return impact;
            }

            /// <summary>
            /// For example, a base of 4 and an impact of 0.25 give 1 to add.
            /// </summary>
            static float MiltiplyMechanic(float startValue, float impact)
            {
                return startValue * impact;
            }

            #endregion
        }


    }

}
