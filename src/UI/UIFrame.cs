using System;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// One trimmed image in an atlas texture. w and h are the untrimmed size in pixels; the offsets
	/// are the transparent margins cut off on each side. UV holds the four texture corners in quad
	/// order: upper left, upper right, lower right, lower left.
	/// </summary>
	[Serializable]
	public class UIFrame
	{
		public Vector2[] UV = new Vector2[4];
		public int w;
		public int h;
		public int lOffset;
		public int rOffset;
		public int uOffset;
		public int dOffset;
	}
}
