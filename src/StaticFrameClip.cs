/*
 * A single non-animated frame with its material and display size.
 */
using System;
using UnityEngine;

[Serializable]
public class StaticFrameClip : MonoBehaviour
{
	public UnityEngine.Material mat;
	public AnimationFrame frame;
	public Vector2 size;
}
