/*
 * Serializable bundle of player options: shadows, sound and music volume, line-of-sight settings,
 * tutorial opt-out, dead soldier count and quality level.
 */
using System;
using Sound;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct OptionsData
{
  public bool unitShadows;
  [Range(0.0f,1)]
  public float soundVolume;
  [Range(0.0f,1)]
  public float musicVolume;
  public bool alwaysLos;
  /// <summary>
  /// Range only limits the Inspector slider; code can still assign any value.
  /// </summary>
  [Range(0.5584f,0.8376f)]
  public float LOSBrightness;
  [Range(8.0F,60.0F)]
    public float LOSTime ;
  public bool tutorialDoNotShow;
  public int deadSoldiersCount;
  public int qualityLevel;
}
