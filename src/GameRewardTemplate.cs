/*
 * Asset for a game reward: rank text, localized description and image.
 */
using UnityEngine;
using I2.Loc;

[CreateAssetMenu(fileName = "GameReward", menuName = "Asset/GameReward")]
public class GameRewardTemplate : PathAsset
{
	public string rank;

	public LocalizedString descriptionText;

	public Sprite image;


}
