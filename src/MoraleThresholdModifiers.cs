/*
 * Defines one serializable set of morale multipliers and delay ranges, and a component that holds
 * one set for each morale state from routing to heroic. The default efficiency and melee values
 * rise with the state, from 0.5 efficiency when routing or wavering to 1.35 when heroic.
 */
using System;
using UnityEngine;

[Serializable]
public class MoraleThresholdModifiersProperties
{
    public float efficiency;
    public float melee;
    /// <summary>
    /// Each delay range defaults to 1..1, so min equals max unless it is changed in the inspector.
    /// </summary>
    public float dotsTransitionDelayMin = 1;
    public float dotsTransitionDelayMax = 1;
    public float dotsRearrangeDelayMin = 1;
    public float dotsRearrangeDelayMax = 1;
}

public class MoraleThresholdModifiers : MonoBehaviour
{
    public MoraleThresholdModifiersProperties routing = new()
    {
        efficiency = .5f,
        melee = 1.0f
    };

    public MoraleThresholdModifiersProperties wavering = new()
    {
        efficiency = .5f,
        melee = 1.0f
    };

    public MoraleThresholdModifiersProperties steady = new()
    {
        efficiency = 1.0f,
        melee = 1.0f
    };

    public MoraleThresholdModifiersProperties confident = new()
    {
        efficiency = 1.15f,
        melee = 1.15f
    };

    public MoraleThresholdModifiersProperties eager = new()
    {
        efficiency = 1.25f,
        melee = 1.25f
    };

    public MoraleThresholdModifiersProperties heroic = new()
    {
        efficiency = 1.35f,
        melee = 1.35f
    };
}
