/*
 * Defines a Unity asset, created from the Assets menu, that holds a fortification's morale
 * factors, replacement fire arc, cover and stealth, ranged and melee damage resistances per
 * facing, and a melee damage factor. The code here only sets defaults and inspector hints; other
 * code reads the fields.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "FortificationModifiers", menuName = "Asset/Settings/Fortification Modifiers")]
public class FortificationModifiers : ScriptableObject
{
	[Serializable]
	public class MoraleModifiers
	{
		public float regeneration = 1f;

		public float inflictedRangeDamage = 1f;

		public float inflictedMeleeDamage = 1f;

		public float getFrontDamage = 1f;

		public float getFlankDamage = 1f;

		public float getRearDamage = 1f;

		public float getCollateralDamage = 1f;

		public float getArtilleryShellDamage = 1f;

		public float getArtillerySolidShotDamage = 1f;

		public float getArtilleryCanisterDamage = 1f;

		public float getMeleeDamage = 1f;

		public float getSmallArmsDamage = 1f;
	}

	public MoraleModifiers moraleModifiers;

	public LocalizedString descriptionText;

	[Tooltip("Replace entity fire arc")]
	[Range(0f, 180f)]
	public float fireArc = 170f;

	[Tooltip("Replace cover value from terrain")]
	public float cover = 1f;

	[Tooltip("Replace stealth from terrain")]
	public float stealth = 1f;

	/// <summary>
	/// All six resistance fields carry FormerlySerializedAs("damageResistance"), so an asset saved
	/// under that one old field name loads the same stored value into each of them.
	/// </summary>
	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	[Header("Range damage resistances")]
	public float rearDamageResistance = 0.75f;

	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	public float flankDamageResistance = 0.75f;

	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	public float frontDamageResistance = 0.75f;

	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	[Header("Melee damage resistances")]
	public float rearMeleeDamageResistance = 0.75f;

	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	public float flankMeleeDamageResistance = 0.75f;

	[FormerlySerializedAs("damageResistance")]
	[Tooltip("Additional damage multiplier")]
	public float frontMeleeDamageResistance = 0.75f;

	[Tooltip("Multiplied on meleeDamage value from weapon")]
	public float meleeDamageFactor = 1.2f;
}
