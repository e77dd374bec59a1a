/*
 * Drives a unit's aiming from a timer kept on the unit model. Start arms the aim and, only when
 * the timer is empty, picks how long aiming takes. Update then moves the timer each frame and sets
 * the Aiming and Aimed flags from it.
 */
namespace GOAP.Modifier;

public class Aiming
{
    private UnitModel data;

    public Aiming(UnitModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
    }

    public void Start()
    {
        data.isAiming = true;
        // A new duration is drawn only once the timer has drained to zero; restarting mid-aim
        // keeps the old duration and the progress made.
        if (data.aimingTime <= 0f)
        {
            // With randomness off this is 0.625 of fireDelayMax, e.g. 4 gives 2.5; with it on, a
            // factor from RandomHelper.Range(0.25, 1) is used.
            data.aimingDuration = data.entProps.fireDelayMax * ((!MonoBehaviourSingleton<PlayerPreferences>.instance.enableRandom) ? 0.625f : RandomHelper.Range(0.25f, 1f));
            if (data.kind == EUnitKind.Infantry)
            {
                Fortification fortification = data.Fortification;
                if (fortification != null)
                {
                    // This averages 1 with the shoot frequency, so a frequency of 0.5 scales the
                    // duration by 0.75.
                    data.aimingDuration *= (1f + fortification.infantryShootFrequency) * 0.5f;
                }
            }
        }

        data.flags[(int)EUnitState.Aimed] = false;
        data.flags[(int)EUnitState.Aiming] = true;
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        // The timer counts up while isAiming is set and down otherwise, so progress drains back
        // instead of resetting.
        data.aimingTime += dt * ((!data.isAiming) ? (-1f) : 1f);
        if (data.aimingTime >= data.aimingDuration)
        {
            data.flags[(int)EUnitState.Aimed] = true;
            data.flags[(int)EUnitState.Aiming] = false;
            // Clamping to the duration makes a drain back to zero take exactly one duration.
            data.aimingTime = data.aimingDuration;
        }
        else if (data.aimingTime <= 0f)
        {
            data.flags[(int)EUnitState.Aimed] = false;
            data.flags[(int)EUnitState.Aiming] = false;
            data.aimingTime = 0f;
        }
    }
}
