/*
 * Holds a list of campaign cross-battle effects as an asset, with the path inherited from
 * PathAsset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CrossBattleSettings", menuName = "Asset/Campaign/Cross Battle Settings")]
public class CrossBattleSettings : PathAsset {
    public Campaign.CrossBattleEffect[] effects;
}
