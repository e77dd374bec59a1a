/*
 * Manages a unit's charge with one timer, chargeTime, which measures both the charge and the
 * cooldown after it. Start zeroes the timer to begin a charge, Update ends it after
 * chargeDuration, and the same timer then counts up toward chargeCoolDown.
 */
using UnityEngine;

namespace GOAP.Modifier;

public class Charge
{
    private UnitModel data;

    public bool IsEnabled => data.chargeTime >= data.entProps.chargeCoolDown;

    public bool IsCharging => data.flags[(int)EUnitState.Charging];

    /// <summary>
    /// While charging this falls from 1 to 0 over chargeDuration; otherwise it rises over
    /// chargeCoolDown, e.g. cooldown 10 and chargeTime 4 give 0.4.
    /// </summary>
    public float Recharge => Mathf.Clamp01((!data.flags[(int)EUnitState.Charging]) ? (data.chargeTime / data.entProps.chargeCoolDown) : (1f - Mathf.Clamp01(data.chargeTime / data.entProps.chargeDuration)));

    public Charge(UnitModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
        // Starting at the cooldown lets a new unit charge at once.
        this.data.chargeTime = data.entProps.chargeCoolDown;
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        data.chargeTime += dt;
        // Cancel zeroes the timer, so the cooldown is counted from the moment the charge ends.
        if (data.flags[(int)EUnitState.Charging] && data.chargeTime >= data.entProps.chargeDuration)
        {
            Cancel();
        }
    }

    public void Start()
    {
        // A Start before the cooldown has elapsed is ignored.
        if (data.chargeTime >= data.entProps.chargeCoolDown)
        {
            data.chargeTime = 0f;
            data.flags[(int)EUnitState.Charging] = true;
            if (data.IsUnderAIControl)
            {
                // Only AI-controlled units are locked, and Cancel unlocks under the same test.
                data.Locked = true;
            }
        }
    }

    public void Cancel()
    {
        if (data.flags[(int)EUnitState.Charging])
        {
            data.chargeTime = 0f;
            data.flags[(int)EUnitState.Charging] = false;
            if (data.IsUnderAIControl)
            {
                data.Locked = false;
            }
        }
    }
}
