using UnityEngine;
using GOAP;

namespace FlagEffect
{
    /// <summary> Flag highlight effect of unit </summary>
    public class Unit : Base
    {
        /// <summary> unit </summary>
        private UnitModel unit;

        /// <summary> Delay before retreat color </summary>
        public float retreatColorDelay = 0.05f;
        /// <summary> in range [0; 1] Maximum alpha of retreat color </summary>
        [Range(0,1)] public float retreatColorMaxAlpha = 1;
        /// <summary> Color when units retreats </summary>
        public Color retreatColor = new Color(1, 1, 1, 1);
        /// <summary> Delay before wavering color </summary>
        public float waveringColorDelay = 2;
        /// <summary> in range [0; 1] Maximum alpha of wavering color </summary>
        [Range(0,1)] public float waveringColorMaxAlpha = 0.25f;
        /// <summary> Color when units at wavering </summary>
        public Color waveringColor = new Color(1, 1, 1, 1);
        /// <summary> Delay before charging color </summary>
        public float chargingColorDelay = 0.2f;
        /// <summary> in range [0; 1] Maximum alpha of charging color </summary>
        [Range(0,1)] public float chargingColorMaxAlpha = 0.25f;
        /// <summary> Color when units charging </summary>
        public Color chargingColor = new Color(0, 0, 0, 1);
        /// <summary> Delay before melee color </summary>
        public float meleeColorDelay = 1;
        /// <summary> in range [0; 1] Maximum alpha of melee color </summary>
        [Range(0,1)] public float meleeColorMaxAlpha = 0.2f;
        /// <summary> Color when attack in melee </summary>
        public Color meleeColor = new Color(0, 0, 0, 1);
        
        /// <summary>
        /// Must run before the first frame, since the animation check reads the unit.
        /// </summary>
        public void Init(UnitModel unitModel)
        {
            unit = unitModel;

            UpdateFlag();
        }

        public void UpdateFlag()
        {
            // Sprite is loaded by the unit's HudSpriteName; call again when that name changes.
            flag.sprite = Resources.Load<Sprite>("GUI/Textures/Hud/" + unit.HudSpriteName);
        }

        protected override bool CheckNextAnimation(ref float colorTime, ref float maxColorAlpha, ref Color color)
        {
            // Priority: retreat, then wavering (morale at or below the wavering threshold, or
            // regroup-fleeing), then charge, then melee. The first match wins. The delay is the
            // hold at peak alpha, and the cycle repeats while the condition lasts.
            if (unit.flags[(int)EUnitState.Retreating])
            {
                colorTime = retreatColorDelay;
                maxColorAlpha = retreatColorMaxAlpha;
                color = retreatColor;
            }
            else if (unit.morale <= MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering ||
                unit.flags[(int)EUnitState.WaveringFallback])
            {
                colorTime = waveringColorDelay;
                maxColorAlpha = waveringColorMaxAlpha;
                color = waveringColor;
            }
            else if (unit.flags[(int)EUnitState.Charging])
            {
                colorTime = chargingColorDelay;
                maxColorAlpha = chargingColorMaxAlpha;
                color = chargingColor;
            }
            else if (unit.flags[(int)EUnitState.MeleeCombat])
            {
                colorTime = meleeColorDelay;
                maxColorAlpha = meleeColorMaxAlpha;
                color = meleeColor;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
