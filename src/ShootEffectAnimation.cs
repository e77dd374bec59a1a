/*
 * Texture animation extended with nine offset vectors for shot effects.
 */
using System;
using UnityEngine;

[Serializable]
public class ShootEffectAnimation : EntityTextureAnimation
{
	public Vector2[] animationOffsets = new Vector2[9];
}
