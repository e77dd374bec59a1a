/*
 * Tracks cavalry dismounting on the model's dismountingTime against the configured cavalry
 * dismountDuration. Start raises Dismounting; Update advances or drains the timer and switches the
 * entity and the regiment's dismounted state.
 */
namespace GOAP.Modifier;

public class CavalryDismounting
{
    private CavalryModel data;

    public CavalryDismounting(CavalryModel data)
    {
        LevelManager.objectsTracker.AddTrackedObject(this, data.strID);
        this.data = data;
    }

    public void Start()
    {
        data.flags[(int)EUnitState.Dismounted] = false;
        data.flags[(int)EUnitState.Dismounting] = true;
    }

    public void Destroy()
    {
        data = null;
    }

    public void Update(float dt)
    {
        data.dismountingTime += dt * ((!data.enableDismounting) ? (-1f) : 1f);
        if (data.dismountingTime >= Config.gameSettings.unitSettings.cavalry.dismountDuration)
        {
            data.flags[(int)EUnitState.Dismounted] = true;
            data.flags[(int)EUnitState.Dismounting] = false;
            data.dismountingTime = Config.gameSettings.unitSettings.cavalry.dismountDuration;
            // This runs on every update that finds the timer at the duration, not just once on
            // completion.
            data.UpdateDismountEntity(EUnitKind.Skirmish);
        }
        else if (data.dismountingTime <= 0f)
        {
            // Completion clears Dismounting, so draining back from a finished dismount skips this
            // cleanup; it runs only when the timer reaches zero while Dismounting is still set.
            if (data.flags[(int)EUnitState.Dismounting])
            {
                data.regimentModifier.CleanupDismounted();
            }

            data.flags[(int)EUnitState.Dismounted] = false;
            data.flags[(int)EUnitState.Dismounting] = false;
            data.dismountingTime = 0f;
        }
    }
}
