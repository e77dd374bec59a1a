/*
 * Draws pooled sprite animations from one EntityTextureAnimation as quads. PlayAtPosition builds
 * an EffectData and either appends it to effects or, when a delay is given, wraps it in a
 * DelayedEffectData queued in delayedEffects. Refresh runs once per frame. It first counts the
 * queue down and moves due entries into effects while playing their sounds. Then it advances each
 * effect's frame, removes finished non-looping clips, and has UpdateEffect write one quad per
 * effect into the batch under rendererKey.
 */
using System;
using UnityEngine;
using GOAP;
using Sound;

public class EffectRenderer
{
    // ----------------------------------------------------------------------
    // INSTANCE SECTION
    // ----------------------------------------------------------------------
    private EntityTextureAnimation textureAnimation;
    /// <summary>
    /// Both arrays hold pooled objects packed into [0, count). Removal swaps the last entry into
    /// the freed slot, so order is not kept. Growth doubles the array when it is full.
    /// </summary>
    private EffectData[] effects = new EffectData[1000]; 
	private DelayedEffectData[] delayedEffects = new DelayedEffectData[1000];
    private int delayedEffectsCount = 0;
    private int effectsCount = 0;
    private int rendererKey;

    // ----------------------------------------------------------------------
    // EFFECT PLAY DATA
    // ----------------------------------------------------------------------
    private class EffectData : ObjectsPool<EffectData>
    {
        public TextureAnimationClip clip;

        // current clip index
        public int frameIndex;

        // extra current clip variables
        public float frameTime;
        /// <summary>
        /// frameTime is the number of seconds per frame; this value collects the time since the
        /// last frame step, and Refresh subtracts whole frameTime steps from it so the remainder
        /// carries over.
        /// </summary>
        public float nextFrameTime;

        // extra vertex data
        public Vector3 basePos;
        /// <summary>
        /// Half-extent axes of the quad, already scaled by Create; UpdateEffect multiplies forward
        /// by the frame's left and right offsets and right by its up and down offsets.
        /// </summary>
        public Vector3 forward;
        public Vector3 right;

        public static EffectData Create(Vector3 pos, int clipIndex, Vector3 forward, Vector3 right, EntityTextureAnimation textureAnimation)
        {
            EffectData result = EffectData.Allocate();
            result.frameIndex = 0;
            result.nextFrameTime = 0f;
            result.clip = textureAnimation.clips[clipIndex];

            var fpsMultiplier = RandomHelper.Range(result.clip.fpsMultiplierMin, result.clip.fpsMultiplierMax);
            // Randomised playback rate: with 20 fps and a multiplier of 1.25 the clip runs at 25
            // fps, giving a frameTime of 0.04 s.
            result.frameTime = 1f / (result.clip.framesPerSecond * fpsMultiplier);
            result.basePos = pos;

            var sizeMultiplier = RandomHelper.Range(textureAnimation.sizeMultiplierMin, textureAnimation.sizeMultiplierMax);
            // Half of the scaled sprite width: size.x 2, size multiplier 1.5 and projectilesScale
            // 1 give 0.5 * 1.5 * 2 * 1 = 1.5, so each axis vector gets 1.5 times its input length.
            var scale = 0.5f * sizeMultiplier * textureAnimation.size.x * PlayerPreferences.instance.projectilesScale;
            result.forward = forward * scale;
            result.right = right * scale;

            return result;
        }
    }

	// ----------------------------------------------------------------------
	class DelayedEffectData : ObjectsPool<DelayedEffectData>
	{
		public EffectData eData;
		public float delay;
        public IEffectPlayer[] soundEffect;

        static readonly IEffectPlayer[] DummyArray = new IEffectPlayer[0];

		public static DelayedEffectData Create(EffectData effect, float delay, IEffectPlayer[] soundEffect)
		{
			DelayedEffectData result = DelayedEffectData.Allocate ();
			result.eData = effect;
			result.delay = delay;
            result.soundEffect = soundEffect ?? DummyArray;
			return result;
		}
	}

    public EffectRenderer(EntityTextureAnimation ta)
    {
        textureAnimation = ta;

        var mat = new Material(ta.mat);
        rendererKey = RenderManager<EffectSprites>.instance.GetKeyForMaterial(mat, 4000, "Effects", string.Empty, false);

        RenderManager<EffectSprites>.instance.ConfigureLightmap(rendererKey);
    }

    /// <summary>
    /// Clears the animation's rendererID so EffectsRenderer.GetRenderer treats it as having no
    /// renderer.
    /// </summary>
    public void Destroy()
    {
        textureAnimation.rendererID = -1;
    }

    /// <summary>
    /// The delay queue is handled first, so an entry that becomes due is drawn in the same call.
    /// </summary>
    public void Refresh()
    {
        var delta = RuntimeVars.deltaTime;

        // update delayed effects
		for (int i = delayedEffectsCount-1; i >= 0; --i)
		{
			// An entry fires on the frame whose delta covers what is left: a delay of 0.05 s with
			// 0.02 s frames becomes 0.03, then 0.01, and fires on the third call.
			if (delayedEffects[i].delay <= delta)
			{
				var effect = delayedEffects[i];
				var effectData = effect.eData;

                if (effectsCount >= effects.Length)
                    Array.Resize(ref effects, 2 * effects.Length);
                effects[effectsCount] = effectData;
                UpdateEffect(effectsCount);

                effectsCount++;

                for (int j = 0, n = effect.soundEffect.Length; j < n; ++j)
                {
					effect.soundEffect[j].PlayAt(effectData.basePos);
                }

				delayedEffects[i].Release();				

				// remove effect
				delayedEffectsCount--;
				// Swap-remove: the last entry moves into slot i. Because the loop runs downwards,
				// that entry was already handled in this call, so nothing is skipped or counted
				// down twice.
				if (i != delayedEffectsCount)
				{
					delayedEffects[i] = delayedEffects[delayedEffectsCount];					
					delayedEffects[delayedEffectsCount] = null;
				}
			}
			else
			{
				delayedEffects[i].delay -= delta;
			}
		}

        // update effects playing sequences
        for (int i = effectsCount - 1; i >= 0; --i)
        {
            var effect = effects[i];

            effect.nextFrameTime += delta;

            // got next frame info
            if (effect.nextFrameTime >= effect.frameTime)
            {
                // early reject, because division takes a while
                int numFramesPassed = (int)(effect.nextFrameTime / effect.frameTime);
                // Advances by every whole frame the collected time covers: a frameTime of 0.04 s
                // with 0.1 s collected gives 2 frames, leaving 0.02 s after the subtraction below.
                effect.frameIndex += numFramesPassed;
                if (effect.frameIndex >= effect.clip.frames.Length)
                {
                    if (effect.clip.loop)
                    {
                        // Wraps past the end: with 10 frames, index 9 plus 2 frames gives 11,
                        // which becomes 1.
                        effect.frameIndex %= effect.clip.frames.Length;
                    }
                    else
                    {
                        // RemoveEffect swap-removes slot i; continue skips drawing the released
                        // entry.
                        RemoveEffect(i);
                        continue;
                    }
                }

                effect.nextFrameTime -= effect.frameTime * numFramesPassed;
            }

			effects[i] = effect;
            UpdateEffect(i);
        }
    }

    // ----------------------------------------------------------------------
    // INTERNAL
    // ----------------------------------------------------------------------
    private void UpdateEffect(int index)
    {
        // Each call reserves room for one more sprite in the batch for rendererKey and writes four
        // vertices starting at its current numVerts; index must be a live slot in effects.
        var renderer = RenderManager<EffectSprites>.instance.AllocateRender(rendererKey, 1);
        var verts = renderer.verts;
        var uv = renderer.uv;
        int vi = renderer.numVerts;

        // last active effect
		var effect = effects[index];
		var currentClipFrame = effect.clip.frames[effect.frameIndex];

        // vertex generation
        float uOffsetx = effect.right.x * currentClipFrame.uOffset;
        float uOffsety = effect.right.y * currentClipFrame.uOffset;
        float uOffsetz = effect.right.z * currentClipFrame.uOffset;

        float dOffsetx = effect.right.x * currentClipFrame.dOffset;
        float dOffsety = effect.right.y * currentClipFrame.dOffset;
        float dOffsetz = effect.right.z * currentClipFrame.dOffset;

        float rOffsetx = effect.forward.x * currentClipFrame.rOffset;
        float rOffsety = effect.forward.y * currentClipFrame.rOffset;
        float rOffsetz = effect.forward.z * currentClipFrame.rOffset;

        float lOffsetx = effect.forward.x * currentClipFrame.lOffset;
        float lOffsety = effect.forward.y * currentClipFrame.lOffset;
        float lOffsetz = effect.forward.z * currentClipFrame.lOffset;

        // Corners run up-left, up-right, down-right, down-left: right scaled by uOffset or dOffset
        // moves the corner up or down, and forward scaled by rOffset or lOffset moves it right or
        // left.
        verts[vi].x = effect.basePos.x + uOffsetx - lOffsetx;
        verts[vi + 1].x = effect.basePos.x + uOffsetx + rOffsetx;
        verts[vi + 2].x = effect.basePos.x - dOffsetx + rOffsetx;
        verts[vi + 3].x = effect.basePos.x - dOffsetx - lOffsetx;

        verts[vi].y = effect.basePos.y + uOffsety - lOffsety;
        verts[vi + 1].y = effect.basePos.y + uOffsety + rOffsety;
        verts[vi + 2].y = effect.basePos.y - dOffsety + rOffsety;
        verts[vi + 3].y = effect.basePos.y - dOffsety - lOffsety;

        verts[vi].z = effect.basePos.z + uOffsetz - lOffsetz;
        verts[vi + 1].z = effect.basePos.z + uOffsetz + rOffsetz;
        verts[vi + 2].z = effect.basePos.z - dOffsetz + rOffsetz;
        verts[vi + 3].z = effect.basePos.z - dOffsetz - lOffsetz;

        uv[vi] = currentClipFrame.UV[0];
        uv[vi + 1] = currentClipFrame.UV[1];
        uv[vi + 2] = currentClipFrame.UV[2];
        uv[vi + 3] = currentClipFrame.UV[3];

        renderer.numVerts += 4;
    }

    private void RemoveEffect(int index)
    {
        effectsCount--;

        effects[index].Release();

        if (index != effectsCount)
        {
            effects[index] = effects[effectsCount];
            effects[effectsCount] = null;
        }
    }

    // ----------------------------------------------------------------------
    // EXTERNAL API
    // ----------------------------------------------------------------------
    public void PlayAtPosition(Vector3 pos, int clipIndex, IEffectPlayer[] soundEffect = null, float delay = 0f)
    {
        // Convenience overload: the quad's forward axis is world right and its right axis is the
        // scene camera's up, centred on pos.
        PlayAtPosition(pos, clipIndex, Vector3.right, RuntimeVars.sceneCamera.transform.up, soundEffect, delay);
    }

    /// <summary>
    /// With isCenterAligned false, the anchor shifts one half-extent along forward. A delay above
    /// zero queues the effect and its sounds for Refresh; otherwise the effect goes straight into
    /// effects and is first drawn on the next Refresh.
    /// </summary>
    public void PlayAtPosition(Vector3 pos, int clipIndex, Vector3 forward, Vector3 right, IEffectPlayer[] soundEffect = null,
        float delay = 0, bool isCenterAligned = true)
    {
        var creationData = EffectData.Create(pos, clipIndex, forward, right, textureAnimation);
        if (!isCenterAligned)
        {
            creationData.basePos += creationData.forward;
        }

        if (delay > 0f)
		{
			var delayedData = DelayedEffectData.Create (creationData, delay, soundEffect);
			int count = delayedEffects.Length;
			if (delayedEffectsCount >= count)
			{
				var newArray = new DelayedEffectData[2 * count];
                Array.Copy(delayedEffects, newArray, count);
				delayedEffects = newArray;
			}
			delayedEffects [delayedEffectsCount] = delayedData;
			delayedEffectsCount++;
		}
		else
		{
			int count = effects.Length;
			if (effectsCount >= count)
			{
				var newArray = new EffectData[2 * count];
                Array.Copy(effects, newArray, count);
				effects = newArray;
			}
			effects [effectsCount] = creationData;
			effectsCount++;
		}
	}

}
