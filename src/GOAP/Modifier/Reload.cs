/*
 * Tracks a unit's reload cycle by writing flags and timers straight into the UnitModel it was
 * given. Start clears Reloaded, sets Reloading, computes reloadDuration and seeds reloadTime.
 * Repeated Update calls advance reloadTime until it reaches the duration, then mark the unit
 * Reloaded and reset its shoot type. Unload clears both flags and the timer. Destroy drops the
 * model reference, so no other method may be called after it.
 */
using UnityEngine;

namespace GOAP.Modifier
{
    public class Reload {
        UnitModel data;

        public Reload(UnitModel data) {
            LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
            this.data = data;
        }

        public void Unload()
        {
            data.flags[(int)EUnitState.Reloaded] = false;
            data.flags[(int)EUnitState.Reloading] = false;
            data.reloadTime = 0f;
        }

        public void Start(float progress, float efficiency)
        {
            data.flags[(int)EUnitState.Reloaded] = false;
            data.flags[(int)EUnitState.Reloading] = true;

            // The efficiency curve scales the base reload, so a curve value of 1 leaves BaseReload
            // unchanged.
            var efficiencyMod = MonoBehaviourSingleton<UnitPreference>.instance.efficiencyDependency.Evaluate(efficiency);

            // For example, a curve value of 1 and a BaseReload of 10 give 10, or anywhere from 8
            // to 12 when randomness is enabled.
            data.reloadDuration = efficiencyMod * BaseReload * (MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom ? RandomHelper.Range(.8f, 1.2f) : 1f);
            // Progress is used as a fraction of the new duration: 0.5 of a 10-second reload starts
            // at 5, leaving 5 to go.
            data.reloadTime = data.reloadDuration * progress;
        }

        public void Destroy()
        {
            data = null;
        }

        public void Update(float dt, float reloadTimeFactor)
        {
            // A factor of zero or below pauses the reload: time stays put and Reloading is
            // cleared, while Reloaded keeps its value.
            if (reloadTimeFactor > 0)
            {
                data.reloadTime += dt * reloadTimeFactor;
                if (data.reloadTime >= data.reloadDuration)
                {
                    data.reloadTime = data.reloadDuration;
                    data.flags[(int)EUnitState.Reloading] = false;
                    data.flags[(int)EUnitState.Reloaded] = true;
                    // BaseReload reads shootType, so after this reset the next Start uses
                    // solid-shot timing unless something changes the type first.
                    data.shootType = EShootType.SolidShot;
                }
                else
                {
                    data.flags[(int)EUnitState.Reloading] = true;
                }
            }
            else
            {
                data.flags[(int)EUnitState.Reloading] = false;
            }
        }

        float BaseReload {
            get {
                var reload = data.Weapon.baseReload + data.SkillData.baseReload;
                reload *= MonoBehaviourSingleton<UnitPreference>.instance.firearmsReloadDependency.Evaluate(data.ActualData.firearms);

                // Only Shell and Canister have their own multiplier; every other shoot type keeps
                // the unmodified value.
                switch (data.shootType)
                {
                    case EShootType.Shell:
                        reload *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.shellBaseReloadModifier;
                        break;
                    case EShootType.Canister:
                        reload *= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.canisterBaseReloadModifier;
                        break;
                }

                // Fortification affects only infantry, and a null fortification leaves the value
                // unchanged.
                if (data.Kind == EUnitKind.Infantry)
                {
                    var fortification = data.Fortification;
                    if (fortification != null)
                    {
                        reload *= fortification.infantryShootFrequency;
                    }
                }

                return reload;
            }
        }
    }
}
