/*
 * Texture animation settings: material, base size with a random size-multiplier range, and its
 * clips.
 */
using System;
using UnityEngine;

[Serializable]
public class EntityTextureAnimation : MonoBehaviour
{
	public UnityEngine.Material mat;
	public Vector2 size;
	public float sizeMultiplierMin = 1f;
	public float sizeMultiplierMax = 1f;

	public TextureAnimationClip[] clips = new TextureAnimationClip[1];

	/// <summary>
	/// Left out of serialization, so every loaded copy starts at -1.
	/// </summary>
	[NonSerialized]
	public int rendererID = -1;
}
