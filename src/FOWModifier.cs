/*
 * Each frame, when the stored fog-of-war preference differs from this component's flag, pushes the
 * flag to the unit manager and then to the preference, so the component's setting wins.
 */
using JetBrains.Annotations;
using UnityEngine;

public class FOWModifier : MonoBehaviour
{
    public bool enableFow = true;
    
    [UsedImplicitly]
    private void Update()
    {
        if ( MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow != enableFow )
        {
            MonoBehaviourSingleton<GOAP.UnitManager>.instance.FowEnable = enableFow;        
            MonoBehaviourSingleton<PlayerPreferences>.instance.enableFow = enableFow;
        }
    }
}
