/*
 * Weapon asset holding firing, damage and cost values along with localized texts. CountForHP turns
 * a unit's HP into a weapon count, and PrepareHint formats the values into tooltip text.
 */
using I2.Loc;
using Sound;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(fileName = "Weapon", menuName = "Asset/Weapon")]
public class WeaponTemplate : PathAsset
{
	public Sprite weaponImage;
	public float effeciveRangeHint;
	public float effectiveRange;
	public float baseReload;
	public float damage;
	public float meleeDamage;
	public float randLow;
	public float randHi;
	public float collateralRadius;
	public AnimationCurve damageDegradation;
	public float adaptationCoeff = 1;
	public int ammunition;
	public int price;
	public float ammoCost;
	public ProjectileSoundEffects soundEffects;
	public ProjectileSoundEffects impactSoundEffects;
	public int cannonRequiredStaff = 1;
	[SerializeField] LocalizedString textName;
	[SerializeField] LocalizedString textType;
	[SerializeField] LocalizedString textShootType;
	[SerializeField] LocalizedString textDescription;

	/// <summary>
	/// LocalizedString converts to string here, giving the text for the active language.
	/// </summary>
	public string Name { get { return textName; } }
	public string Type { get { return textType; } }
	public string ShootType { get { return textShootType; } }
	public string Description { get { return textDescription; } }

	public int CountForHP(float hp)
	{
		// Rounds up: hp 100 with cannonRequiredStaff 3 gives 34 weapons.
		return Mathf.CeilToInt(hp / cannonRequiredStaff);
	}

	/// <summary>
	/// Fire rate is 3000 / baseReload with at most one decimal, so baseReload 150 shows 20.
	/// Accuracy is randLow times 100. Range shows effeciveRangeHint, not effectiveRange.
	/// </summary>
	public string PrepareHint()
	{
		// added \n to fit better in the panel area
		return string.Format("{0}\n{1} {2}\n\n{3}\n\n Damage: {4}\n Effective range: {5}\n Fire rate: {6}\n Accuracy: {7}\n Melee: {8}",
			Name.ToUpper(),
			Type,
			ShootType,
			Description,
			damage,
			effeciveRangeHint,
			Mathf.Round(3000 / baseReload).ToString("#.#"),
			randLow * 100,
			meleeDamage
		);
	}
}
