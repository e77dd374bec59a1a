using UnityEngine;

/// <summary>
/// Battle UI block that follows the running mission. Deactivate stops it when the mission ends.
/// </summary>
public abstract class MissionUI_Base : MonoBehaviour
{
    public virtual void Deactivate()
    {
        enabled = false;
    }
}
