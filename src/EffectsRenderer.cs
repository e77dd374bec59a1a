/*
 * Turns one unit's volley into visible effects. PlayAtPosition picks the shot animation for the
 * unit kind, places the muzzle point from regiment size and facing, and aims an end point with
 * random spread. It then starts a trail and plays the muzzle flash through a per-animation
 * EffectRenderer. For artillery it also schedules hit effects and a ground mark, both delayed by
 * the flight time. GetRenderer creates one EffectRenderer per EntityTextureAnimation on first use
 * and stores its index in rendererID. Update refreshes every renderer each frame, then counts down
 * the delayed marks and adds each due one as a textured dot.
 */
using UnityEngine;
using System;
using GOAP;
using Sound;

public class EffectsRenderer : MonoBehaviourSingleton<EffectsRenderer>
{
	public ShootEffectAnimation Artillery;
	public ShootEffectAnimation Cavalry;
	public ShootEffectAnimation Infantry;
	public ShootEffectAnimation Skirmish;

    public EntityTextureAnimation artHitAnimationSolid;
    public EntityTextureAnimation artHitAnimationCanister;
    public EntityTextureAnimation artHitAnimationShell;
    public EntityTextureAnimation artHitAnimationWater;

    public StaticFrameClip soldierTrails;
    public StaticFrameClip artShellTrails;
    public StaticFrameClip artSolidTrails;

    /// <summary>
    /// Number of fragment sprites per canister shot, and the half-angle in degrees of the cone they
    /// are spread over.
    /// </summary>
    public int canisterHitAnimations = 30;
    public float canisterHitsDegree = 30f;

    /// <summary>
    /// Largest random scatter added to a shell or solid shot's end point; a scattered point is kept
    /// only if it stays within shootMissDegree of the aim.
    /// </summary>
    public float shellHitsMaxMissDistance = 80f;
    public float solidHitsMaxMissDistance = 80f;
    public float shootMissDegree = 10f;

    public int shellHitAnimations = 30;
    public float shellMinRadius = 50f, shellMaxRadius = 300f;

    /// <summary>
    /// Trail speeds in distance per second; the artillery speeds also set hit delays, since a delay
    /// is a distance divided by a speed.
    /// </summary>
    public float soldierTrailsSpeed =  100f;
    public float artShellTrailsSpeed = 100f;
    public float artSolidTrailsSpeed = 100f;
    public float artCanisterTrailsSpeed = 100f;

    [Header("Explosion settings")]
    public Texture2D explosionTexture;
    public float explosionScale = 1f;
    public Vector2 explosionOffset = Vector2.zero;

    /// <summary>
    /// Grown by doubling in GetRenderer; each animation's rendererID indexes this array.
    /// </summary>
    private EffectRenderer[] renderers = new EffectRenderer[10]; 
    private int renderersCount = 0;

    private int explosionRendererKey;
    private float explosionWidth, explosionHeight;
    /// <summary>
    /// Billboard parameters from the scaled texture size, computed once in Awake and reused for
    /// every mark.
    /// </summary>
    private float[] explosionBParms;
    private DelayedExplosionData[] delayedExplosions = new DelayedExplosionData[1000];
    private int delayedExplosionsCount = 0;

    // ------------------------------------------------------------------------
    // DELAYED EXPLOSION DATA
    // ------------------------------------------------------------------------
    private class DelayedExplosionData : ObjectsPool<DelayedExplosionData>
    {
        public float delay;
        public Vector3 explosionPos;

        public static DelayedExplosionData Create(Vector3 explosionPos, float delay)
        {
            var result = DelayedExplosionData.Allocate();
            result.delay = delay;
            result.explosionPos = explosionPos;

            return result;
        }
    } // end of class DelayedExplosionData

    // ------------------------------------------------------------------------
    // ------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        TrailsRenderer.Init(soldierTrails.mat);

        var material = new Material( Shader.Find("UltimateGenerals/UnitLight") );
        material.mainTexture = explosionTexture;

        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(material);

        explosionRendererKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(material, 1024, "EXPLOSION_HOLES", string.Empty, true);

        // Mark size is the texture's pixel size times explosionScale: a 64 by 32 texture at scale
        // 1.5 gives 96 by 48. The same size is used for the water test before a mark is queued.
        explosionWidth = explosionTexture.width * explosionScale;
        explosionHeight = explosionTexture.height * explosionScale;
        explosionBParms = UnitView.GroundBillboardParams(explosionWidth, explosionHeight);

        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(Artillery.mat);
        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(Cavalry.mat);
        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(Infantry.mat);
        MonoBehaviourSingleton<TerrainModifiersManager>.instance.ConfigureLightmapFor(Skirmish.mat);
    }

    /// <summary>
    /// Resets each created animation's rendererID to -1 so a later GetRenderer call builds a new
    /// renderer instead of reading a slot of this instance's array.
    /// </summary>
    public override void Destroy ()
    {
        for (var i = 0; i < renderersCount; ++i)
        {
            renderers[i].Destroy();
        }

        base.Destroy();
    }

    public void Update()
    {
        // update
        for (var i = 0; i < renderersCount; ++i)
        {
            renderers[i].Refresh();
        }

        var delta = RuntimeVars.deltaTime;

        // update explosions queue
        for (var i = delayedExplosionsCount-1; i >= 0; --i)
        {
            // Same countdown as in EffectRenderer.Refresh: a mark fires on the frame whose delta
            // is at least the remaining delay; otherwise the delay shrinks by delta.
            if (delayedExplosions[i].delay <= delta)
            {
                var effect = delayedExplosions[i];

                // add explosion dot
                var renderer = RenderManager<TexturedDots>.instance.AllocateRender(explosionRendererKey, 1);
                renderer.AddDot(effect.explosionPos, explosionBParms, 1f, true);

                // remove play action
                effect.Release();

                delayedExplosionsCount--;
                if (i != delayedExplosionsCount)
                {
                    delayedExplosions[i] = delayedExplosions[delayedExplosionsCount];
                    delayedExplosions[delayedExplosionsCount] = null;
                }
            }
            else
            {
                delayedExplosions[i].delay -= delta;
            }
        }

        // update explosion color
        RenderManager<TexturedDots>.instance.UpdateTintColor(explosionRendererKey, RuntimeVars.unitLightColor);
    }

    /// <summary>
    /// Returns the renderer for ta and creates it on first use; a negative rendererID means none
    /// exists yet, and the new renderer's index is stored back into ta.
    /// </summary>
    EffectRenderer GetRenderer(EntityTextureAnimation ta)
    {
        if (ta.rendererID < 0)
        {
            if (renderers.Length == renderersCount)
            {
                EffectRenderer[] old = new EffectRenderer[renderersCount * 2];
                for (int i = 0; i < renderersCount; ++i)
                {
                    old[i] = renderers[i];
                }
                renderers = old;
                Debug.Log("Increased max effect renderers count. New max value <color=yellow>" + renderers.Length + "</color>");
            }

            renderers[renderersCount] = new EffectRenderer(ta);

            ta.rendererID = renderersCount;
            renderersCount++;
        }


        return renderers[ta.rendererID];
    }


    /// <summary>
    /// rotationIndex counts 22.5-degree steps of facing and enemyDist is the flight distance;
    /// target is only read for artillery firing shells or the enum's default shot type.
    /// </summary>
    public void PlayAtPosition(EUnitKind kind, Vector3 startPos, int rotationIndex, Vector2 regimentSize, 
                               float enemyDist, EShootType shootType, IEffectPlayer[] soundEffect, UnitModel target, bool isVisible)
    {
		ShootEffectAnimation anim;
		switch (kind)
		{
		    case EUnitKind.Infantry:  anim = Infantry;  break;
		    case EUnitKind.Skirmish:  anim = Skirmish;  break;
		    case EUnitKind.Artillery: anim = Artillery; break;
            case EUnitKind.Cavalry: anim = Cavalry; break;
            default:
                throw new Exception("Unknown unit kind: " + kind);
        }

        var clipIndex = RandomHelper.Range(0, anim.clips.Length);
        var offsetsIndex = rotationIndex;
        // Facings from 9 on reuse mirrored offsets: offsetsIndex becomes 16 - rotationIndex, so 10
        // uses entry 6 and 15 uses entry 1, and the negated width flips the horizontal offset.
        if (offsetsIndex >= 9)
        {
            offsetsIndex = 18 - offsetsIndex - 2;
            regimentSize.x = -regimentSize.x;
        }

        // Muzzle point: animationOffsets are fractions of half the regiment size, applied along
        // world right and the main camera's up.
        var pos = startPos + Vector3.right * (regimentSize.x / 2f) * anim.animationOffsets[offsetsIndex].x +
                             Camera.main.transform.up * (regimentSize.y / 2f) * anim.animationOffsets[offsetsIndex].y;

        // calculate start position
        var angle = 22.5f * rotationIndex;

        // the "seeking" direction
        var dir = Quaternion.Euler(0, angle, 0) * new Vector3(0f, 0f, -1f) * enemyDist;

        // add some randomness to the seeking angle
        angle += RandomHelper.Range(-shootMissDegree, shootMissDegree);
        // rotationIndex 0 aims along -z and rotationIndex 4 (90 degrees) aims along -x; endPos
        // adds up to shootMissDegree of spread to that aim and lies enemyDist from the muzzle.
        Vector3 endPos = Quaternion.Euler(0, angle, 0) * new Vector3(0f, 0f, -1f) * enemyDist + pos;

		TerrainController.instance.AdjustHeight(ref endPos, 0);

        if (kind == EUnitKind.Artillery)
        {
            // artillery locks on one of the target dots so it may hit explicitly
            if (shootType == EShootType.Shell || shootType == default(EShootType))
            {
                var dotIndex = RandomHelper.Range(0, target.aliveDots);
                // A random alive dot is taken as the end point only if its flattened direction
                // lies within shootMissDegree of the unspread aim dir.
                if (Vector3.Angle(dir, (target.dots[dotIndex].pos.ConvertPos() - pos).SnapYToZero()) < shootMissDegree)
                {
                    endPos = target.dots[dotIndex].pos.ConvertPos();
					TerrainController.instance.AdjustHeight(ref endPos, 0);

                    if (kind == EUnitKind.Artillery)
                    {
                        Debug.DrawLine(pos, endPos, Color.magenta);
                    }
                }
            }
        }

        // Canister sets only a speed, so trails stays null and no trail is played for it.
        var trailsSpeed = 0f;
        StaticFrameClip trails = null;

        // trails effect
		switch (kind)
		{
            case EUnitKind.Infantry:
			case EUnitKind.Cavalry:
            case EUnitKind.Skirmish:
                trails = soldierTrails;
                trailsSpeed = soldierTrailsSpeed;
                break;

            case EUnitKind.Artillery:
                switch (shootType)
                {
                    case EShootType.Shell:
                        trails = artShellTrails;
                        trailsSpeed = artShellTrailsSpeed;

                        // add some randomness to the flight end target
                        Vector3 tempEnd = endPos + (Quaternion.Euler(0, RandomHelper.Range(0f, 360f), 0) * Vector3.right) * RandomHelper.Range(0f, shellHitsMaxMissDistance);

                        // The scattered point is kept only while its direction stays within
                        // shootMissDegree of dir; otherwise endPos keeps its unscattered value.
                        if (Vector3.Angle(tempEnd - pos, dir) < shootMissDegree)
                        {
                            endPos = tempEnd;
                            TerrainController.instance.AdjustHeight(ref endPos, 0);
                        }
                        break;

                    case EShootType.SolidShot:
                        trails = artSolidTrails;
						trailsSpeed = artSolidTrailsSpeed;

                        // add some randomness to the flight end target
                        tempEnd = endPos + (Quaternion.Euler(0, RandomHelper.Range(0f, 360f), 0) * Vector3.right) * RandomHelper.Range(0f, solidHitsMaxMissDistance);

						if (Vector3.Angle((tempEnd - pos).SnapYToZero(), dir) < shootMissDegree)
                        {
	                        endPos = tempEnd;
	                        TerrainController.instance.AdjustHeight(ref endPos, 0);
                        }

    				    break;
    
                    case EShootType.Canister:
                        trailsSpeed = artCanisterTrailsSpeed;
    				    break;
                }

                break;

            default:
                throw new Exception("Unknown unit kind: " + kind);
        }

        if (trails != null)
        {
			TrailsRenderer.instance.Play(pos, endPos, trailsSpeed, trails);
        }

        if (isVisible)
        {
	        // shoot animation
			angle =  Vector3.Angle(endPos - pos, new Vector3(0f,0f,-1f));
			// Vector3.Angle gives 0 to 180 degrees; when the flight goes toward +x, the angle
			// becomes 360 minus itself, making a full turn measured from -z.
			if ((endPos - pos).x > 0) 
			{
				angle = 360 - angle;
			}
	        // The flash's up axis is -up rotated in camera space and then turned into world space;
	        // its right axis follows the unit's facing rather than the spread angle.
	        var shootUp = Camera.main.transform.TransformDirection(Quaternion.Euler(0f, 0f, -angle) * -Vector3.up);
			var shootRight = Camera.main.transform.TransformDirection(Quaternion.Euler(0f, 0f, -22.5f * rotationIndex) * Vector3.right);
			var shootRenderer = GetRenderer(anim);
			// The flash is not centre-aligned, so the sprite's anchor moves one half-extent along
			// shootUp from the muzzle point.
			shootRenderer.PlayAtPosition(pos, clipIndex, shootUp, shootRight, null, 0f, false);
        }

        if (kind == EUnitKind.Artillery)
        {
            // The hit delay is the flight time from enemyDist and the trail speed: 500 units at
            // 100 per second gives 5 s. Canister passes no delay and times its fragments itself.
            var shootHitDelay = enemyDist / trailsSpeed;

            // hit effect
            switch (shootType)
            {
                case EShootType.SolidShot:
                    PlaySolidHit(endPos, shootHitDelay, soundEffect);
                    break;

                case EShootType.Canister:
                    PlayCanisterHit(pos, endPos);
                    break;

                case EShootType.Shell:
                    PlayShellHit(endPos, shootHitDelay, soundEffect);
                    break;
            };

            // explosion mark on ground
            var explosionPos = endPos + explosionOffset.ConvertPos();
            // A mark goes on the dots batch only when the area at the offset position is not
            // water, and it appears after the same hit delay.
            if (!MonoBehaviourSingleton<TerrainModifiersManager>.instance.IsWater(explosionPos, explosionWidth, explosionHeight))
            {
                delayedExplosions[delayedExplosionsCount++] = DelayedExplosionData.Create(explosionPos, shootHitDelay);
            }
        }
    }

    // ------------------------------------------------------------------------
    // INTERNAL
    // ------------------------------------------------------------------------
    private void PlayCanisterHit(Vector3 startPos, Vector3 endPos)
    {
        // Fragments spread over a sector out to the shot range; taking the square root of a
        // uniform value makes fragment density even across the sector's area instead of bunched
        // near the muzzle.
        var shootRange = Vector3.Distance(startPos, endPos);
        var shootDirection = (endPos - startPos).normalized;

        var effectRenderer = GetRenderer(artHitAnimationCanister);

        for (int i = 0; i < canisterHitAnimations; ++i)
        {
            // get canister hit position and play it
            var clipIndex = RandomHelper.Range(0, artHitAnimationCanister.clips.Length);
            var len = shootRange * Mathf.Sqrt(RandomHelper.Value);
            var pos = startPos + Quaternion.Euler(0, RandomHelper.Range(-canisterHitsDegree, canisterHitsDegree), 0) * shootDirection * len;

            // Each fragment appears after its own flight time: 150 units at speed 100 waits 1.5 s.
            var delay = len / artCanisterTrailsSpeed;
            effectRenderer.PlayAtPosition(pos, clipIndex, null, delay);
        }
    }

    /// <summary>
    /// Water tiles get only the splash. On land, one shell burst plays with the sounds at the
    /// impact, plus shellHitAnimations fragments in a ring around it.
    /// </summary>
    private void PlayShellHit(Vector3 pos, float baseDelay, IEffectPlayer[] soundEffect)
    {
        var terrain = MonoBehaviourSingleton<TerrainModifiersManager>.instance.GetTerrain(pos);
        if (terrain == ETerrain.Water || terrain == ETerrain.WaterNoPass)
        {
			PlayWaterHit (pos, baseDelay, soundEffect);
		}
		else
		{

            var clipIndex = RandomHelper.Range(0, artHitAnimationShell.clips.Length);
            var effectRenderer = GetRenderer(artHitAnimationShell);
            effectRenderer.PlayAtPosition(pos, clipIndex, soundEffect, baseDelay);

            effectRenderer = GetRenderer(artHitAnimationCanister);
            for (int i = 0; i < shellHitAnimations; ++i)
            {
                clipIndex = RandomHelper.Range(0, artHitAnimationCanister.clips.Length);
                var len = RandomHelper.Range(shellMinRadius, shellMaxRadius);
                var randomPos = pos + (Quaternion.Euler(0, RandomHelper.Range(0f, 360f), 0) * Vector3.right) * len;

                // Fragments start after the shell lands and then wait for their own flight: a base
                // of 5 s plus 200 / 100 gives 7 s.
                var delay = len / artShellTrailsSpeed;
                effectRenderer.PlayAtPosition(randomPos, clipIndex, null, baseDelay + delay);
            }
        }
    }
    
    /// <summary>
    /// Same water test as PlayShellHit; on land a single solid-shot clip plays with the sounds
    /// after baseDelay.
    /// </summary>
    private void PlaySolidHit(Vector3 pos, float baseDelay, IEffectPlayer[] soundEffect)
    {
        var terrain = MonoBehaviourSingleton<TerrainModifiersManager>.instance.GetTerrain(pos);
        if (terrain == ETerrain.Water || terrain == ETerrain.WaterNoPass)
        {
			PlayWaterHit (pos, baseDelay, soundEffect);
		}
		else
		{
            var clipIndex = RandomHelper.Range(0, artHitAnimationSolid.clips.Length);
            var effectRenderer = GetRenderer(artHitAnimationSolid);
            effectRenderer.PlayAtPosition(pos, clipIndex, soundEffect, baseDelay);
        }
    }

	private void PlayWaterHit (Vector3 pos, float baseDelay, IEffectPlayer[] soundEffect)
	{
        var clipIndex = RandomHelper.Range(0, artHitAnimationWater.clips.Length);
        var effectRenderer = GetRenderer(artHitAnimationWater);
        effectRenderer.PlayAtPosition(pos, clipIndex, soundEffect, baseDelay);
	}
}
