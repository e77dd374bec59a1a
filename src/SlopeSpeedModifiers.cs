/*
 * Serializable speed multipliers whose fields are named for downhill and uphill degree ranges. The
 * downhill defaults are above 1 and the uphill defaults below 1.
 */
using System;
using UnityEngine;

[Serializable]
public class SlopeSpeedModifiersProperties
{
    public float degreesDown36 = 1.35f;
    public float degreesDown35_16 = 1.25f;
    public float degreesDown15_6 = 1.15f;
    public float degreesDown5_1 = 1.07f;
    public float degreesUp0_5 = .9f;
    public float degreesUp6_15 = .7f;
    public float degreesUp16_35 = .5f;
    public float degreesUp36 = .3f;
}

public class SlopeSpeedModifiers : MonoBehaviour
{
    public SlopeSpeedModifiersProperties properties;
}
