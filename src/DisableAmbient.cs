/*
 * Two seconds after Start, disables every AudioSource in the scene whose object name contains the
 * ambient marker.
 */
using UnityEngine;

public class DisableAmbient : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Invoke("Disable", 2);
	}
	
    private void Disable()
    {
        // Sources on inactive objects are not found here and stay enabled.
        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        if (sources.Length > 0)
        {
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].transform.name.Contains("_audiosource_ambient"))
                {
                    sources[i].enabled = false;
                }
            }
        }
    }
}
