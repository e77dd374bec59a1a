/*
 * Asset listing texture swaps: blocks whose texture matches refTexture get a random pick from
 * textures.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "DefaultFortificationAppearance", menuName = "Asset/Settings/Fortification Appearance")]
public class FortificationAppearance : ScriptableObject {
    [Serializable]
    public struct ReplacementItem {
        public Texture2D refTexture;
        public Texture2D[] textures;
    }

    public ReplacementItem[] replacements;
}
