/*
 * Holds global sound and music levels within [0, 1] and announces changes. Each setter clamps the
 * value, ignores it when unchanged, and otherwise stores it and raises the event with old and new
 * values. For example, setting 1.5 while at 1 clamps to 1 and raises nothing, while setting -0.2
 * from 0.5 stores 0 and raises (0.5, 0).
 */
using UnityEngine;

public static class SoundController
{
    public delegate void VolumeChangedDelegate(float oldValue, float newValue);
    public static event VolumeChangedDelegate OnVolumeLevelChanged;
    public static event VolumeChangedDelegate OnMusicLevelChanged;

    private static float vLevel = 1;
    public static float volumeLevel {
        get {
            return vLevel;
        }
        set {
            float newValue = Mathf.Clamp(value, 0f, 1f);
            if (vLevel == newValue) return;
            float oldValue = vLevel;
            vLevel = newValue;
            if (OnVolumeLevelChanged != null) OnVolumeLevelChanged(oldValue, newValue);
        }
    }

    private static float mLevel = 1;
    public static float musicLevel {
        get {
            return mLevel;
        }
        set {
            float newValue = Mathf.Clamp(value, 0f, 1f);
            if (mLevel == newValue) return;
            float oldValue = mLevel;
            mLevel = newValue;
            if (OnMusicLevelChanged != null) OnMusicLevelChanged(oldValue, newValue);
        }
    }
}
