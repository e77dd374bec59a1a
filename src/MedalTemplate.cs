/*
 * Medal asset that exposes its localized name and description as plain strings, together with
 * ribbon and medal sprites and a Steam achievement id.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "Medal", menuName = "Asset/Medal")]
public class MedalTemplate : PathAsset
{
	[SerializeField]
	LocalizedString textName;
	public string Name { get { return textName; } }

	[SerializeField]
	LocalizedString textDescription;

	public string Description { get { return  textDescription; } }


	public Sprite ribbonSprite;

	public Sprite medalSprite;

	public string steamAchievementID;
}
