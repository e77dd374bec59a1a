using UnityEngine;

/// <summary>
/// Shades the cells of the LOS grid that a visibility table marks as not seen, as ground quads of
/// the tint material drawn by the TexturedDots renderers. The shade of each cell moves towards
/// the table by lerpFactor per second in Update, which may run on a worker thread; UpdateColor,
/// on the main thread, hands the quads to the renderers. After FadeOut every cell moves towards
/// clear until the next UpdateLos.
/// </summary>
public class FOWRenderer
{
	/// <summary>
	/// Shades below one step of an 8-bit alpha are not drawn.
	/// </summary>
	private const float MinShade = 1f / 255f;

	private readonly float lerpFactor;
	private readonly float brightness;
	private readonly int rendererKey;
	private readonly float[] quadParams;
	private readonly Vector3[] cellPositions;
	private readonly float[] shades;
	private bool[] losTable;
	private bool fadeOut;

	public bool EnableRender { private get; set; } = true;

	public FOWRenderer(Material tint, float lerpFactor, float brightness, bool[] losTable)
	{
		this.lerpFactor = lerpFactor;
		this.brightness = brightness;
		this.losTable = losTable;

		LOS los = TerrainModifiersManager.instance.los;
		int count = los.levelWidth * los.levelHeight;
		shades = new float[count];
		cellPositions = new Vector3[count];
		for (int i = 0; i < count; i++)
		{
			var pos = new Vector3(((i % los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinX, 0f,
				((i / los.levelWidth) + 0.5f) * los.sizeScale + los.levelBoundsMinY);
			TerrainController.instance.AdjustHeight(ref pos, 20f);
			cellPositions[i] = pos;
		}

		quadParams = GOAP.UnitView.GroundBillboardParams(los.sizeScale, los.sizeScale);
		rendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(tint, Mathf.Min(count, 16000), "FOW_" + tint.name, string.Empty, false);
	}

	public void UpdateLos(bool[] losTable)
	{
		this.losTable = losTable;
		fadeOut = false;
	}

	public void FadeOut()
	{
		fadeOut = true;
	}

	public void Update(float dt)
	{
		Step(Mathf.Clamp01(lerpFactor * dt));
	}

	/// <summary>
	/// Moves every cell straight to its target.
	/// </summary>
	public void Update()
	{
		Step(1f);
	}

	private void Step(float t)
	{
		for (int i = 0; i < shades.Length; i++)
		{
			float target = fadeOut || losTable[i] ? 0f : brightness;
			shades[i] += (target - shades[i]) * t;
		}
	}

	public void UpdateColor()
	{
		if (!EnableRender)
			return;

		for (int i = 0; i < shades.Length; i++)
		{
			if (shades[i] < MinShade)
				continue;

			var quads = RenderManager<TexturedDots>.instance.AllocateRender(rendererKey, 1);
			quads.AddDot(ref cellPositions[i], quadParams, shades[i]);
		}
	}

	public void OnDestroy()
	{
		RenderManager<TexturedDots>.instance.DestroyRenderForMaterial(rendererKey);
	}
}
