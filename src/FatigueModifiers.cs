using System;
using UnityEngine;

/// <summary>
/// Multipliers for each fatigue level, from fresh to exhausted. Values saved in the inspector
/// replace these defaults.
/// </summary>
[Serializable]
public class FatigueModifiersProperties
{
	[Serializable]
	public class Modifiers
	{
		public float speed = 1f;
		public float melee = 1f;
		public float efficiency = 1f;
	}

	public Modifiers fresh = new Modifiers();
	public Modifiers warmedUp = new Modifiers();
	public Modifiers tired = new Modifiers();
	public Modifiers veryTired = new Modifiers();
	public Modifiers exhausted = new Modifiers();
}

public class FatigueModifiers : MonoBehaviour
{
	public FatigueModifiersProperties properties;
}
