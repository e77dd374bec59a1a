/*
 * Keeps a unit's condition in the range 0 to 1 and maps it to fatigue modifiers. UpdateStat
 * adjusts the entity's per-activity fatigue rates with stamina curves. Each Update sums the rates
 * for the unit's current state flags and applies them over dt. It then chooses the modifier band
 * that matches the new condition. The constructor runs UpdateStat so the rates are ready before
 * the first Update.
 */
using UnityEngine;

namespace GOAP.Modifier;

public class Fatigue
{
    private UnitModel data;

    private Entity.FatigueImpacts fatigueImpacts;

    public FatigueModifiersProperties.Modifiers Modifiers { get; private set; }

    public Fatigue(UnitModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
        UpdateStat();
    }

    public void UpdateStat()
    {
        fatigueImpacts = data.entity.fatigueImpacts;
        UnitPreference.FatigueStaminaBonus fatigueStaminaBonus = MonoBehaviourSingleton<UnitPreference>.instance.fatigueStaminaBonus;
        float x = data.actualData.stamina;
        // Stamina multiplies regeneration but adds an offset to each activity rate; every curve is
        // read at the unit's stamina.
        fatigueImpacts.regeneration *= fatigueStaminaBonus.regeneration.Evaluate(x);
        fatigueImpacts.walking += fatigueStaminaBonus.walking.Evaluate(x);
        fatigueImpacts.running += fatigueStaminaBonus.running.Evaluate(x);
        fatigueImpacts.charging += fatigueStaminaBonus.charging.Evaluate(x);
        fatigueImpacts.meleeCombat += fatigueStaminaBonus.meleeCombat.Evaluate(x);
        fatigueImpacts.shooting += fatigueStaminaBonus.shooting.Evaluate(x);
        fatigueImpacts.reloading += fatigueStaminaBonus.reloading.Evaluate(x);
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        float num = fatigueImpacts.regeneration;
        // Melee and charging are exclusive here, and melee takes precedence.
        if (data.flags[(int)EUnitState.MeleeCombat])
        {
            // Melee drain scales with the share of dots in melee, e.g. 20 of 80 alive dots gives a
            // quarter of the full rate.
            num += fatigueImpacts.meleeCombat * (float)data.meleeDotsCount / (float)data.aliveDots;
        }
        else if (data.flags[(int)EUnitState.Charging])
        {
            num += fatigueImpacts.charging;
        }

        // Limbered, which ArtilleryLimbering sets on completion, is charged at the running rate;
        // running or that flag excludes walking.
        if (data.flags[(int)EUnitState.Running] || data.flags[(int)EUnitState.Limbered])
        {
            num += fatigueImpacts.running;
        }
        else if (data.flags[(int)EUnitState.Walking])
        {
            num += fatigueImpacts.walking;
        }

        // Shooting and reloading add their rates independently of movement and of each other.
        if (data.flags[(int)EUnitState.Shooting])
        {
            num += fatigueImpacts.shooting;
        }

        if (data.flags[(int)EUnitState.Reloading])
        {
            num += fatigueImpacts.reloading;
        }

        // The summed rate is applied per unit of dt, e.g. a net -0.02 at dt 0.5 lowers condition
        // by 0.01, and the result is clamped to 0 to 1.
        data.condition = Mathf.Clamp01(data.condition + num * dt);
        Modifiers = GetModifiers(data.condition);
    }

    /// <summary>
    /// Bands are tested from fresh downward and the first one met wins, e.g. fresh 0.8 and warmedUp
    /// 0.6 put a condition of 0.7 in warmedUp; anything below veryTired is exhausted.
    /// </summary>
    private static FatigueModifiersProperties.Modifiers GetModifiers(float condition)
    {
        FatigueModifiersProperties fatigueModifiersProperties = MonoBehaviourSingleton<UnitPreference>.instance.fatigueModifiers;
        UnitPreference.FatigueThreshold fatigueThreshold = MonoBehaviourSingleton<UnitPreference>.instance.fatigueThreshold;
        if (condition >= fatigueThreshold.fresh)
        {
            return fatigueModifiersProperties.fresh;
        }

        if (condition >= fatigueThreshold.warmedUp)
        {
            return fatigueModifiersProperties.warmedUp;
        }

        if (condition >= fatigueThreshold.tired)
        {
            return fatigueModifiersProperties.tired;
        }

        if (condition >= fatigueThreshold.veryTired)
        {
            return fatigueModifiersProperties.veryTired;
        }

        return fatigueModifiersProperties.exhausted;
    }
}
