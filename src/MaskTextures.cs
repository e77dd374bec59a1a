/*
 * Mask texture atlases for each unit type and artillery state. Each atlas has sixteen sector UV
 * frames and a white region with its relative size. Load fetches the shared instance from
 * Resources.
 */
using System;
using UnityEngine;

[Serializable]
public class MaskTextures : MonoBehaviour
{
	[Serializable]
	public class Atlas
	{
		[Serializable]
		public class SectorFrame
		{
			public Vector2[] uv = new Vector2[4];
		}


		public Texture2D atlas;
		public float relWidth;
		public float relHeight;
		public SectorFrame[] sectors = new SectorFrame[16];
		public float whiteRelWidth;
		public float whiteRelHeight;
		public Vector2[] uvWhite = new Vector2[4];
	}

	public Atlas artillery;
	public Atlas artilleryLimbering;
	public Atlas artilleryReload;
	public Atlas artilleryWalk;
	public Atlas infantry;
	public Atlas cavalry;
    public Atlas supply;

	public static MaskTextures Load()
	{
		// Resources.Load returns null when nothing with this component sits at that path.
		MaskTextures result = Resources.Load<MaskTextures>("Prefabs/Data/animMasks");
		return result;
	}
}
