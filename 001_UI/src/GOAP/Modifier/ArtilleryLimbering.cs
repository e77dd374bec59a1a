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
        data.flags[17] = false;
        data.flags[16] = true;
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        // Runs backward while limbering is disabled; flag 16 marks in progress, 17 complete, and
        // both clear at zero.
        data.limberingTime += dt * ((!data.enableLimbering) ? (-1f) : 1f);
        if (data.limberingTime >= MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration)
        {
            data.flags[17] = true;
            data.flags[16] = false;
            // Clamped so reversing starts from the full duration, not from overshoot.
            data.limberingTime = MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.artilleryUnloadDuration;
        }
        else if (data.limberingTime <= 0f)
        {
            data.flags[17] = false;
            data.flags[16] = false;
            data.limberingTime = 0f;
        }
    }
}
