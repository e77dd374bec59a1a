/*
 * Mirrors Unity's clock into RuntimeVars every frame from a persistent LevelTimer object created
 * by Init. deltaTime is forced to 0 when the time scale is not positive. deltaRealTime is the
 * real-time gap between frames, measured from the value seeded in Start.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Timer : MonoBehaviour
{
    public static void Init()
    {
        var go = new GameObject("LevelTimer");
        go.AddComponent<Timer>();
        DontDestroyOnLoad(go);
    }

    [UsedImplicitly]
    private void Start()
    {
        RuntimeVars.realtimeSinceStartup = Time.realtimeSinceStartup;
    }

    [UsedImplicitly]
    private void Update()
    {
        RuntimeVars.time = Time.time;
        if (Time.timeScale <= 0.0f)
        {
            RuntimeVars.deltaTime = 0.0f;
        }
        else
        {
            RuntimeVars.deltaTime = Time.deltaTime;
        }

        float realTime = Time.realtimeSinceStartup;
        RuntimeVars.deltaRealTime = realTime - RuntimeVars.realtimeSinceStartup;
        RuntimeVars.realtimeSinceStartup = realTime;
    }
}
