/*
 * Serializable set of ability flags held by a component so they can be set in the inspector. Every
 * flag defaults to false except holdFire, useFrontLines and fallback.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialAbilitiesProperties
{
    public bool run;
    public bool limbering;
    public bool fortify;
    public bool holdPosition;
    public bool roadColumn;
    public bool retreat;
    public bool charge;
    public bool holdFire = true;
    public bool useFrontLines = true;
    public bool fireAtMove;
    public bool skirmish;
    public bool fallback = true;
}

public class SpecialAbilities : MonoBehaviour
{
    public SpecialAbilitiesProperties properties;
}
