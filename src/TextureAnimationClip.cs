/*
 * Frame sequence with a playback rate, a random rate-multiplier range and a looping flag.
 */
using System;
using UnityEngine;

[Serializable]
public class TextureAnimationClip
{
	public AnimationFrame[] frames;

	public float framesPerSecond = 25f;

	public float fpsMultiplierMin = 1f;

	public float fpsMultiplierMax = 1f;

	public bool loop = true;
}
