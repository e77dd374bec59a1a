using System;
using UnityEngine;

/// <summary>
/// Look of one unit kind on the battlefield: attack arc and general lines, shadow and highlight
/// quads, soldier scatter and the melee radius. UnitPreference holds one per kind and fills the
/// animations in Awake.
/// </summary>
[Serializable]
public class AppearanceProperties
{
	/// <summary>
	/// Half-ranges of the random offset of a soldier from his place, per activity.
	/// </summary>
	[Serializable]
	public struct RandomOffset
	{
		public float idleX;
		public float idleZ;
		public float movingX;
		public float movingZ;
		public float runningX;
		public float runningZ;
		public float retreatingX;
		public float retreatingZ;
		public float meleeX;
		public float meleeZ;
	}

	public Material arcLineMaterial;
	public Material generalLineMaterial;
	public float generalLineWidth;

	public Vector2 shadowSize;
	public Vector3 shadowOffset;
	public Vector2 hightlightSize;
	public Vector3 highlightOffset;

	public RandomOffset randomOffset;

	public float meleeMaxRadiusStanding;
	public float meleeMaxRadiusMoving;

	public float deadSoldierOffsetDuration;
	public float deadSoldierOffsetXRange;
	public float deadSoldierOffsetYRange;

	[NonSerialized]
	public AnimationsPack.EntityAnimations southAnimations;
	[NonSerialized]
	public AnimationsPack.EntityAnimations northAnimations;
}
