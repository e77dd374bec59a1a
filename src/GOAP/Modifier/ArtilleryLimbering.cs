/*
 * Tracks artillery limbering on the model's limberingTime. Start raises the Limbering flag, and
 * Update advances or drains the timer against artilleryUnloadDuration from UnitPreference.
 */
namespace GOAP.Modifier;

public class ArtilleryLimbering
{
    private ArtilleryModel data;

    public ArtilleryLimbering(ArtilleryModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
    }

    public void Start()
    {
        // Start only sets flags and leaves the timer and enableLimbering alone, so progress
        // follows whatever enableLimbering holds on the model.
        data.flags[(int)EUnitState.Limbered] = false;
        data.flags[(int)EUnitState.Limbering] = true;
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        // Runs backward while limbering is disabled; Limbering marks in progress, Limbered complete, and
        // both clear at zero.
        data.limberingTime += dt * ((!data.enableLimbering) ? (-1f) : 1f);
        if (data.limberingTime >= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration)
        {
            data.flags[(int)EUnitState.Limbered] = true;
            data.flags[(int)EUnitState.Limbering] = false;
            // The clamp means that once enableLimbering is cleared, draining back to zero takes
            // one full unload duration.
            data.limberingTime = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration;
        }
        else if (data.limberingTime <= 0f)
        {
            data.flags[(int)EUnitState.Limbered] = false;
            data.flags[(int)EUnitState.Limbering] = false;
            data.limberingTime = 0f;
        }
    }
}
