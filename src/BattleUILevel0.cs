/*
 * Holds five RectTransform parents for battle HUD items; BattleUIController spawns it from a
 * prefab in Awake.
 */
using UnityEngine;

public class BattleUILevel0 : MonoBehaviour
{
	public RectTransform unitHUDParent;

	public RectTransform boostPointsParent;

	public RectTransform capturePointsParent;

	public RectTransform fortificationsParent;

	public RectTransform manualSpawnAreaParent;
}
