/*
 * One animation frame: four UV points and four edge offsets defaulting to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationFrame
{
	public Vector2[] UV = new Vector2[4];
	public float lOffset = 1f;
	public float rOffset = 1f;
	public float uOffset = 1f;
	public float dOffset = 1f;
}
