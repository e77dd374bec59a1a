/*
 * Draws one unit on the battlefield and drives its visual and sound feedback. Each frame,
 * UpdateSprites fades every soldier dot by map edge, line of sight and dismounting, advances its
 * animation frame, and writes four vertices per visible dot into a shared sprite buffer;
 * UpdateHighlights then reuses the visible counts it left behind to place selection or shadow
 * quads. UpdateArc and UpdateGeneralCircle rebuild one terrain-following line mesh for the fire
 * arc or command radius, and both share a fade value through UpdateLineAlpha. SetupAttackEffects
 * schedules delayed shots on random dots, which UpdateAttackEffects fires later, while two Arrow
 * objects show the move and attack paths. DropGuns turns an artillery unit into infantry, handing
 * its old dots to the dead-dot renderer and multiplying the survivors by four.
 */
using System;
using System.Collections.Generic;
using Sound;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GOAP {
public class UnitView {
	/// <summary>
	/// Animation sets indexed by EAnimation, one slot for each of the thirteen values that
	/// UpdateSide and DropGuns assign. Most slots whose animation is missing are filled from an
	/// earlier slot rather than left null.
	/// </summary>
	private readonly EntityTextureAnimation[] packs = new EntityTextureAnimation[13];

	private readonly AppearanceProperties appearance;

	/// <summary>
	/// Time of the previous UpdateSprites call. float.MinValue marks the first call, on which an
	/// enemy dot's line-of-sight alpha snaps straight to 0 or 1 instead of fading.
	/// </summary>
	private float lastUpdateSpritesTime = float.MinValue;

	/// <summary>
	/// Twelve floats: the x, y, z offsets of four quad corners, two top corners then two bottom
	/// ones, as built by BillboardParams and read when writing sprite vertices.
	/// </summary>
	private float[] soldierBParams = new float[4 * 3];

	/// <summary>
	/// Passed by ref to DeadDotsRenderer when dots die. It lies flat on the ground when the
	/// aligned-dead-sprites preference is on, and faces the camera otherwise.
	/// </summary>
	private float[] deadSoldierBParams = new float[4 * 3];

	/// <summary>
	/// Corner offsets for the secondary regiment size, used by running artillery or supply and by
	/// captive skirmish dots.
	/// </summary>
	private float[] secondarySoldierBParams = new float[4 * 3];

	private float[] highlightBParams = new float[4 * 3];

	private float[] shadowBParams = new float[4 * 3];

	/// <summary>
	/// Distance stored by SetupAttackEffects and handed to every effect that UpdateAttackEffects
	/// later plays.
	/// </summary>
	private float shootDist;

	/// <summary>
	/// A shot waiting to be fired; UpdateAttackEffects plays it once RuntimeVars.time reaches
	/// startTime.
	/// </summary>
	struct ShootEffect {
		public float startTime;
		public Dot dot;
		public UnitModel target;
	}

	readonly List<ShootEffect> shootEffects = new List<ShootEffect>();

	/// <summary>
	/// Scratch list reused by SetupAttackEffects so that picking shooters does not allocate; it is
	/// cleared after each use.
	/// </summary>
	readonly List<Dot> tmpDots = new List<Dot>(255);

	private bool renderDots;
	private bool renderLines;

	private readonly UnitModel data;

	/// <summary>
	/// Buffer offset and renderer that UpdateHighlights got from the last allocation.
	/// </summary>
	private int renderOffset;
	private TexturedDots renderer;

	/// <summary>
	/// Segments per drawn line: each fire-arc edge or arc is split into 100 pieces, and the command
	/// circle into 400.
	/// </summary>
	private const int NumOfArcSteps = 100;
	private const int NumOfCircleSteps = 400;

	private readonly TexturedLine lines;
	private readonly Material lineMaterial;

	private readonly IEffectPlayer[] muzzleSoundEffect;
	private readonly IEffectPlayer[] impactSoundEffect;

	/// <summary>
	/// Fade factor in 0..1 shared by the fire arc and the command circle; it scales the material's
	/// template alpha.
	/// </summary>
	private float linesAlpha = 0f;

	/// <summary>
	/// Counts that UpdateSprites rebuilds each call; UpdateSprites sizes its sprite allocation from
	/// amountOfVisible, and UpdateHighlights from amountOfVisibleHighlights.
	/// </summary>
	public int amountOfVisible = 0;
	private int amountOfVisibleHighlights = 0;

	/// <summary>
	/// Realtime at which the arc or circle started showing; UpdateLineAlpha measures its appear,
	/// visible and fade-out phases from it.
	/// </summary>
	public float selectTime = 0f;

	/// <summary>
	/// Material key in the UnitSprites render manager; DropGuns replaces it when the unit's sprites
	/// change.
	/// </summary>
	private int dotsMaterialKey;

	private readonly int enemyHighlightKey;
	private readonly int allyHighlightKey;
	private readonly int shadowKey;

	private readonly GameObject linesRender;

	/// <summary>
	/// Height added to every dot's altitude, chosen once from the unit kind at construction.
	/// </summary>
	private readonly float altitudeOffset;

	/// <summary>
	/// Order matters: data and appearance must be set before UpdateSide and UpdateCameraParams read
	/// them, and isGeneral must be known before the line buffer is sized and the line material is
	/// picked.
	/// </summary>
	public UnitView(UnitModel data, WeaponTemplate weapon) {
		LevelManager.objectsTracker.AddTrackedObject(this, data.strID);

		this.data = data;
		altitudeOffset = GetAltitudeOffset(data);
		isGeneral = data.kind == EUnitKind.General || data.kind == EUnitKind.Supply;

		appearance = data.appearance;
		lines = new TexturedLine();
		// General and supply units draw one 400-segment circle; other units draw five 100-segment
		// lines for the arc (three edges plus two curves), so the reservation is 1600 or 2000.
		lines.Reserve((isGeneral ? NumOfCircleSteps : NumOfArcSteps * 5) * 4);

		UpdateSide(true);

		// Each highlight variant (enemy, ally and shadow) gets its own material key, so
		// UpdateHighlights can switch between them per call.
		enemyHighlightKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(
			MonoBehaviourSingleton<UnitPreference>.instance.enemyHighlightMaterial, 4000, "Highlight_Enemy", string.Empty,
			false);
		allyHighlightKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(
			MonoBehaviourSingleton<UnitPreference>.instance.friendHighlightMaterial, 4000, "Highlight_Ally", string.Empty,
			false);
		shadowKey = RenderManager<TexturedDots>.instance.GetKeyForMaterial(
			MonoBehaviourSingleton<UnitPreference>.instance.shadowHighlihtMaterial, 4000, "Highlight_Shadow", string.Empty,
			false);

		UpdateCameraParams();

		if (weapon.soundEffects != null) {
			muzzleSoundEffect = SoundSystem.instance.LoadProjectileEffects(weapon.soundEffects);
		}

		if (weapon.impactSoundEffects != null) {
			impactSoundEffect = SoundSystem.instance.LoadProjectileEffects(weapon.impactSoundEffects);
		}

		// A copy of the template material, so that UpdateArc and UpdateGeneralCircle can change
		// this unit's line color without touching the shared asset.
		lineMaterial = new Material(isGeneral ? appearance.generalLineMaterial : appearance.arcLineMaterial);
		linesRender = RenderObjectsPool.instance.RegRenderer(lines.mesh, lineMaterial,
			data.name + "_" + (isGeneral ? "General" : "fireArc"));
		// Kept hidden until an arc or circle is first drawn; RenderLines toggles it afterwards.
		linesRender.SetActive(false);
	}

	/// <summary>
	/// Picks the height offset for a unit's sprites from its kind. A dismounted skirmisher uses the
	/// infantry offset and a mounted one the cavalry offset; any kind not listed falls back to
	/// infantry.
	/// </summary>
	public static float GetAltitudeOffset(UnitModel unit) {
		switch (unit.kind) {
			case EUnitKind.Skirmish:
				return unit.flags[(int) EUnitState.Dismounted] ? MonoBehaviourSingleton<UnitPreference>.instance.infantryAltitudeOffset : MonoBehaviourSingleton<UnitPreference>.instance.cavalryAltitudeOffset;
			case EUnitKind.Cavalry:
			case EUnitKind.General:
				return MonoBehaviourSingleton<UnitPreference>.instance.cavalryAltitudeOffset;
			case EUnitKind.Supply:
				return MonoBehaviourSingleton<UnitPreference>.instance.supplyAltitudeOffset;
			case EUnitKind.Artillery:
				return MonoBehaviourSingleton<UnitPreference>.instance.artilleryAltitudeOffset;
			default:
				return MonoBehaviourSingleton<UnitPreference>.instance.infantryAltitudeOffset;
		}
	}

	/// <summary>
	/// With init true, rebuilds the animation slots and sprite material for the unit's side. On
	/// every call it replaces both arrows, and only a live unit gets new ones.
	/// </summary>
	public void UpdateSide(bool init) {
		if (init) {
			// A supply unit reads its side from the model; other units read it from their entity
			// properties.
			var side = data is SupplyModel ? data.Side : data.Entity.properties.side;
			var animations = (side == ESide.South ? appearance.southAnimations : appearance.northAnimations);
			// Slots are filled in this order because each fallback reads a slot assigned earlier.
			// For example, a missing aiming animation takes Charge, which may itself have come
			// from Run, then Walk, then Idle.
			packs[(int) EAnimation.Idle] = animations.idle;
			packs[(int) EAnimation.Walk] = animations.walk ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.Run] = animations.run ?? packs[(int) EAnimation.Walk];
			packs[(int) EAnimation.Shoot] = animations.shoot ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.Melee] = animations.melee ?? packs[(int) EAnimation.Walk];
			packs[(int) EAnimation.Death] = animations.death ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.CrewDeath] =
				(animations.crewDeath ?? packs[(int) EAnimation.Death]) ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.Reload] = animations.reload ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.Charge] = animations.charge ?? packs[(int) EAnimation.Run];
			packs[(int) EAnimation.Aiming] = animations.aiming ?? packs[(int) EAnimation.Charge];
			packs[(int) EAnimation.Fallback] = animations.fallback ?? packs[(int) EAnimation.Run];
			packs[(int) EAnimation.CaptiveIdle] = animations.captiveIdle ?? packs[(int) EAnimation.Idle];
			packs[(int) EAnimation.Captive] = animations.captive ?? packs[(int) EAnimation.Walk];

			// A mip bias of -1 makes the GPU sample a more detailed mip level of the sprite
			// texture.
			packs[(int) EAnimation.Idle].mat.mainTexture.mipMapBias = -1;

			var artilleryRendererAtlas = Config.masks.artillery;
			packs[(int) EAnimation.Idle].mat.SetTexture("_MaskTex", artilleryRendererAtlas.atlas);

			// The key is taken after the mask texture is set, so the render manager groups this
			// unit under the fully set up Idle material.
			dotsMaterialKey = RenderManager<UnitSprites>.instance.GetKeyForMaterial(packs[(int) EAnimation.Idle].mat, 4000,
				"UnitRenderer", "UltimateGenerals/UnitLight");

			RenderManager<UnitSprites>.instance.ConfigureLightmap(dotsMaterialKey);
		}

		// Old arrows are torn down before new ones are created, so a side change does not leave
		// the previous arrows in the scene.
		if (arrow != null) {
			arrow.Destroy();
		}

		if (data.IsAlive) {
			arrow = new Arrow(Arrow.EType.Arrow, data.side, data + "_move");
		}

		if (attackArrow != null) {
			attackArrow.Destroy();
		}

		if (data.IsAlive) {
			attackArrow = new Arrow(Arrow.EType.Arrow, data.side, data + "_attack");
		}
	}

	/// <summary>
	/// Hides the line mesh and tears down both arrows, clearing their references.
	/// </summary>
	public void Destroy() {
		linesRender.SetActive(false);

		arrow.Destroy();
		arrow = null;

		attackArrow.Destroy();
		attackArrow = null;
	}

	/// <summary>
	/// Builds corner offsets for every quad this unit draws. Standing sprites face the camera as it
	/// is oriented at the time of the call, while shadows and highlights lie flat.
	/// </summary>
	private void UpdateCameraParams() {
		var scale = 1f;
		soldierBParams = BillboardParams(data.entProps.regimentSize.x * scale, data.entProps.regimentSize.y * scale);
		deadSoldierBParams = MonoBehaviourSingleton<PlayerPreferences>.instance.alignedDeadSprites
			? GroundBillboardParams(data.entProps.regimentSize.x * scale, data.entProps.regimentSize.y * scale)
			: BillboardParams(data.entProps.regimentSize.x * scale, data.entProps.regimentSize.y * scale);
		secondarySoldierBParams = BillboardParams(data.entProps.secondaryRegimentSize.x * scale,
			data.entProps.secondaryRegimentSize.y * scale);
		shadowBParams = GroundBillboardParams(appearance.shadowSize.x, appearance.shadowSize.y);
		highlightBParams = GroundBillboardParams(appearance.hightlightSize.x, appearance.hightlightSize.y);
	}

	/// <summary>
	/// The GameObject is only toggled when its active state actually differs from the requested
	/// value.
	/// </summary>
	public bool RenderLines {
		get { return renderLines; }
		set {
			if (linesRender.activeSelf != value) {
				linesRender.SetActive(value);
			}

			renderLines = value;
		}
	}

	/// <summary>
	/// Draws a straight segment from local (x, z) to (x + dx, z + dz), split into 100 pieces. Each
	/// end point is moved to world space, clipped to the field, raised 5 above the terrain, and
	/// brought back to local space because the mesh is drawn under t.
	/// </summary>
	private void DrawArcLine(float x, float z, float dx, float dz, Transform t) {
		for (var index2 = 0; index2 < NumOfArcSteps; index2++) {
			var start = new Vector3(x + dx * index2 / 100f, 0f, z + dz * index2 / 100f);
			start = t.TransformPoint(start);
			TerrainController.instance.ClipWithGameFieldBounds(ref start);
			TerrainController.instance.AdjustHeight(ref start, 5f);
			start = t.InverseTransformPoint(start);

			var end = new Vector3(x + dx * (index2 + 1) / 100f, 0f, z + dz * (index2 + 1) / 100f);
			end = t.TransformPoint(end);
			TerrainController.instance.ClipWithGameFieldBounds(ref end);
			TerrainController.instance.AdjustHeight(ref end, 5f);
			end = t.InverseTransformPoint(end);

			lines.DrawLine(start, end, 10f);
		}
	}

	/// <summary>
	/// Rebuilds the fire-arc outline in the line renderer's local space, with its transform placed
	/// at the unit. The outline has two straight edges leaving the front corners at plus and minus
	/// half the fire angle, a front line joining the tips, and two curved arcs.
	/// </summary>
	public void UpdateArc(bool showArc, float effectiveRange, Vector3 unitSize, Vector3 position,
		Quaternion rotation) {
		//NOTE X is WIDTH, Z is DEPTH
		UpdateLineAlpha(showArc);

		var t = linesRender.transform;
		t.position = position;
		t.rotation = rotation;

		var range = effectiveRange;

		// The mesh is cleared before redrawing, so segments from the previous frame do not pile
		// up.
		lines.Clear();


		// Half the fire angle. For example, 60 degrees gives 30 degrees, so arcX = 0.5 × range and
		// arcZ ≈ 0.866 × range.
		var angle = data.fireArcDegrees * Mathf.Deg2Rad * .5f;
		
		var arcX = Mathf.Sin(angle) * range;
		var arcZ = Mathf.Cos(angle) * range;

		var z0 = unitSize.z*0.5f;
		
		//next draw from real position and from front of the formation
		DrawArcLine(unitSize.x * 0.5f, z0, arcX, arcZ, t);
		DrawArcLine(-unitSize.x * 0.5f, z0, -arcX, arcZ, t);
		// Joins the tips of the two curves at depth z/2 + range, which is where each curve starts
		// when i is 0.
		DrawArcLine(-unitSize.x * 0.5f, unitSize.z * 0.5f + range, unitSize.x, 0, t);

		// Each curve sweeps from straight ahead (angle 0) out to the half angle. It is centered on
		// the left or right front corner, so the formation's width widens the covered area.
		for (var i = 0; i < NumOfArcSteps; i++) {
			//we need both sides and ofsets to shift siply dans fire area
			var arcXL0 = Mathf.Sin(angle *    ((float)i    )/NumOfArcSteps) * range;
			var arcZL0 = Mathf.Cos(angle *    ((float)i    )/NumOfArcSteps) * range;
			var arcXL1 = Mathf.Sin(angle * (((float)i) + 1)/NumOfArcSteps) * range;
			var arcZL1 = Mathf.Cos(angle * (((float)i) + 1)/NumOfArcSteps) * range;
			
			var startLeft = new Vector3(unitSize.x * 0.5f + arcXL0, 0f, unitSize.z * 0.5f + arcZL0);
			startLeft = t.TransformPoint(startLeft);
			TerrainController.instance.ClipWithGameFieldBounds(ref startLeft);
			TerrainController.instance.AdjustHeight(ref startLeft, 5f);
			startLeft = t.InverseTransformPoint(startLeft);

			var endLeft = new Vector3(unitSize.x * 0.5f + arcXL1, 0f, unitSize.z * 0.5f + arcZL1);
			endLeft = t.TransformPoint(endLeft);
			TerrainController.instance.ClipWithGameFieldBounds(ref endLeft);
			TerrainController.instance.AdjustHeight(ref endLeft, 5f);
			endLeft = t.InverseTransformPoint(endLeft);

			var startRight = new Vector3(-unitSize.x * 0.5f - arcXL0, 0f, unitSize.z * 0.5f + arcZL0);
			startRight = t.TransformPoint(startRight);
			TerrainController.instance.ClipWithGameFieldBounds(ref startRight);
			TerrainController.instance.AdjustHeight(ref startRight, 5f);
			startRight = t.InverseTransformPoint(startRight);

			var endRight = new Vector3(-unitSize.x * 0.5f - arcXL1, 0f, unitSize.z * 0.5f + arcZL1);
			endRight = t.TransformPoint(endRight);
			TerrainController.instance.ClipWithGameFieldBounds(ref endRight);
			TerrainController.instance.AdjustHeight(ref endRight, 5f);
			endRight = t.InverseTransformPoint(endRight);

			lines.DrawLine(startLeft, endLeft, 10f);
			lines.DrawLine(startRight, endRight, 10f);
		}

		// Drawing forces the mesh on, even if UpdateLineAlpha has just hidden it.
		RenderLines = true;

		lines.UpdateMesh();
		// Enemy arcs are drawn in plain red, without the fade; player arcs keep their color and
		// scale the template alpha by linesAlpha.
		if (data.side != RuntimeVars.playerSide) {
			lineMaterial.color = Color.red;
		}
		else {
			float alpha = appearance.arcLineMaterial.color.a * linesAlpha;
			lineMaterial.color =
				new Color(lineMaterial.color.r, lineMaterial.color.g, lineMaterial.color.b, alpha);
		}
	}

	/// <summary>
	/// Advances linesAlpha through three phases timed from selectTime: fade in over arcAppearTime,
	/// hold for arcVisibleTime, then fade out over arcFadeoutTime. For example, with phases of 0.5,
	/// 2 and 1 seconds, at 2.8 s passedTime becomes 0.3 and the alpha cap is 0.7; after 3.5 s the
	/// lines are hidden. When not visible, alpha drops by deltaRealTime / arcAppearTime until it
	/// reaches 0.
	/// </summary>
	private void UpdateLineAlpha(bool visible) {
		var arcAppearTime = MonoBehaviourSingleton<UnitPreference>.instance.arcAppearDisappearTime;
		if (visible) {
			var passedTime = RuntimeVars.realtimeSinceStartup - selectTime;
			if (passedTime < arcAppearTime) {
				if (linesAlpha < 1f) {
					linesAlpha += RuntimeVars.deltaRealTime/arcAppearTime;
					if (linesAlpha > 1f) {
						linesAlpha = 1f;
					}
				}
			}
			else {
				passedTime -= arcAppearTime + MonoBehaviourSingleton<UnitPreference>.instance.arcVisibleTime;
				if (passedTime <= 0f) {
					if (linesAlpha < 1f) {
						linesAlpha += RuntimeVars.deltaRealTime/ arcAppearTime;
						if (linesAlpha > 1f) {
							linesAlpha = 1f;
						}
					}
				}
				else {
					if (passedTime >= MonoBehaviourSingleton<UnitPreference>.instance.arcFadeoutTime) {
						RenderLines = false;
						return;
					}

					var alpha = 1f - passedTime/MonoBehaviourSingleton<UnitPreference>.instance.arcFadeoutTime;
					// If alpha is above the fade-out cap, it snaps down to the cap; if below, it
					// keeps rising, but never past the cap.
					if (linesAlpha >= alpha) {
						linesAlpha = alpha;
					}
					else {
						linesAlpha += RuntimeVars.deltaRealTime/ arcAppearTime;
						if (linesAlpha > alpha) {
							linesAlpha = alpha;
						}
					}
				}
			}
		}
		else {
			if (linesAlpha <= 0f) {
				RenderLines = false;
				return;
			}

			linesAlpha -= RuntimeVars.deltaRealTime/ arcAppearTime;
			if (linesAlpha <= 0f) {
				linesAlpha = 0f;
				RenderLines = false;
			}
		}
	}

	/// <summary>
	/// Draws the command-radius circle for a selected general or supply unit.
	/// </summary>
	public void UpdateGeneralCircle(bool isSelected, Vector3 position) {
		if (isGeneral && data.side == RuntimeVars.playerSide) {
			//fade in and out only for player general
			UpdateLineAlpha(isSelected);
		}

		// The fade above still runs while the unit is deselected, but no new circle is drawn.
		if (!isSelected || !isGeneral) {
			return;
		}

		lines.Clear();

		// The circle radius is the unit's own command radius plus the bonus from its skills.
		var radius = data.commandRadius + data.skillData.commandRadius;

		// Points are built directly around position, unlike the arc's local-space points, and each
		// is raised 10 above the terrain. Using sine for x and cosine for z puts the first point
		// straight along +z from the centre.
		for (var i = 0; i < NumOfCircleSteps; i++) {
			Vector3 start, end;
			start.x = position.x + Mathf.Sin(0.015707964f*i)*radius;
			start.z = position.z + Mathf.Cos(0.015707964f*i)*radius;

			end.x = position.x + Mathf.Sin(0.015707964f*(i + 1))*radius;
			end.z = position.z + Mathf.Cos(0.015707964f*(i + 1))*radius;

			start.y = end.y = 0;
			TerrainController.instance.AdjustHeight(ref start, 10f);
			TerrainController.instance.AdjustHeight(ref end, 10f);
			lines.DrawLine(start, end, appearance.generalLineWidth);
		}

		RenderLines = true;

		lines.UpdateMesh();
		var alpha = appearance.generalLineMaterial.color.a * linesAlpha;
		lineMaterial.color = new Color(lineMaterial.color.r, lineMaterial.color.g, lineMaterial.color.b, alpha);
	}

	/// <summary>
	/// Places selection quads (enemy or ally color) or shadow quads under the unit's dots. The
	/// count comes from the last UpdateSprites call, so that call must run first in the frame.
	/// </summary>
	public void UpdateHighlights(bool isSelected) {
		var manager = RenderManager<TexturedDots>.instance;

		renderer = isSelected
			? manager.AllocateRender(data.side != RuntimeVars.playerSide ? enemyHighlightKey : allyHighlightKey,
				amountOfVisibleHighlights)
			: manager.AllocateRender(shadowKey, amountOfVisibleHighlights);

		// A negative offset means the buffer could not supply the space, and nothing is drawn this
		// frame.
		renderOffset = renderer.Allocate(amountOfVisibleHighlights);
		if (renderOffset < 0) {
			return;
		}

		var bParams = isSelected ? highlightBParams : shadowBParams;

		var offset = isSelected ? appearance.highlightOffset : appearance.shadowOffset;
		
		// The offset is raised by a terrain-plane factor, and its x and z are divided by the
		// terrain scale before being applied to the dots.
		offset.y += 13f * MonoBehaviourSingleton<UnitPreference>.instance.shadowTerrainPlaneFactor;
		offset.x /= TerrainController.instance.scaleX;
		offset.z /= TerrainController.instance.scaleY;

		renderer.AddBillboards(data.dots, offset, bParams, renderOffset, data.aliveDots);
	}

	/// <summary>
	/// Runs in two passes. The first sets each dot's renderAlpha and counts visible dots and
	/// highlights; the second, after allocating exactly that many sprites, writes UVs, alpha, mask
	/// UVs and four vertices per visible dot.
	/// </summary>
	public void UpdateSprites(UnitModel.LOSGrid[] losGrids, int losGridsCount) {
		var terrainMinusExtents = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsWidthExt;
		var terrainHeightMinusExtents = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsHeightExt;
		var terrainOffsetXExtents = MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinXExt;
		var terrainOffsetYExtents =
			MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinYExt;

		var terrainPlusExtentsMaxX =
			MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinXExt + terrainMinusExtents;
		var terrainPlusExtentsMaxY =
			MonoBehaviourSingleton<TerrainModifiersManager>.instance.terrainBoundsMinYExt + terrainHeightMinusExtents;
		// A border width of 0 is replaced by 1, so the edge-fade divisions below never divide by
		// zero.
		var borderDecay = MonoBehaviourSingleton<TerrainModifiersManager>.instance.borderExtents == 0
			? 1
			: MonoBehaviourSingleton<TerrainModifiersManager>.instance.borderExtents;

		var isEnemy = data.side != RuntimeVars.playerSide;

		// outOfPlay (artillery and supply) and isCaptive (skirmish) only decide when the smaller
		// secondary sprite size is used.
		var outOfPlay = data.kind == EUnitKind.Artillery || data.kind == EUnitKind.Supply;

		var isCaptive = data.kind == EUnitKind.Skirmish;

		amountOfVisible = 0;
		amountOfVisibleHighlights = 0;
		var isNoLos = MonoBehaviourSingleton<TerrainModifiersManager>.instance.los == null;
		var fortification = data.Fortification;
		for (var i = 0; i < data.aliveDots; i++) {
			var dot = data.dots[i];
			var minEdgeFactor = 1f;

			// Fortification marker cleanup
			int killed = fortification == null ? -1 : fortification.placeholders.Length;
			// Once the whole unit is dead, its live dots fade at 0.05 per unit of deltaTime, so a
			// fully opaque dot needs 20 time units to vanish.
			if (!data.IsAlive && dot.isAlive) {
				dot.losAlpha = dot.renderAlpha = Mathf.Max(0f, dot.renderAlpha - RuntimeVars.deltaTime * 0.05f);
				if (dot.renderAlpha > 0f) {
					amountOfVisible++;
					if (dot.showHightlight) {
						amountOfVisibleHighlights++;
					}
				}
			}else if (fortification != null && i >= killed) {
				// In a fortification, dots at or beyond the placeholder count fade out twice as
				// fast as above.
				dot.losAlpha= dot.renderAlpha = Mathf.Max(0f, dot.renderAlpha - RuntimeVars.deltaTime * 0.1f);
				if (dot.renderAlpha > 0f) {
					amountOfVisible++;
					if (dot.showHightlight) {
						amountOfVisibleHighlights++;
					}
				}
			}
			else {
				//edge of the map functionality
				var pos = dot.pos;

				var losInd = dot.losInd;
				// A dot whose line-of-sight cell is outside the supplied grids is hidden at once
				// and left out of the counts.
				if (!isNoLos && losInd >= losGridsCount) {
					dot.renderAlpha = 0;
					continue;
				}

				// Past the map extents, visibility falls off linearly over the border width. For
				// example, with a border of 50, a dot 25 beyond the minimum x gets factor 0.5; a
				// dot past both x and y limits multiplies the two factors.
				if (pos.x < terrainOffsetXExtents) {
					var factor = (terrainOffsetXExtents - pos.x)/borderDecay;
					if (factor > 1f) {
						factor = 1;
					}

					minEdgeFactor *= 1f - factor;
				}
				else if (pos.x > terrainPlusExtentsMaxX) {
					var factor = (pos.x - terrainPlusExtentsMaxX)/borderDecay;
					if (factor > 1f) {
						factor = 1f;
					}

					minEdgeFactor *= 1f - factor;
				}

				if (pos.y < terrainOffsetYExtents) {
					var factor = (terrainOffsetYExtents - pos.y)/borderDecay;
					if (factor > 1f) {
						factor = 1f;
					}

					minEdgeFactor *= 1f - factor;
				}
				else if (pos.y > terrainPlusExtentsMaxY) {
					var factor = (pos.y - terrainPlusExtentsMaxY)/borderDecay;
					if (factor > 1f) {
						factor = 1f;
					}

					minEdgeFactor *= 1f - factor;
				}

				//los functionality
				if (isEnemy && !isNoLos) {
					if (lastUpdateSpritesTime <= float.MinValue) {
						dot.losAlpha = !losGrids[losInd].visibleToEnemy ? 0f : 1f;
					}
					else {
						var deltaTime = RuntimeVars.realtimeSinceStartup - lastUpdateSpritesTime;
						if (losGrids[losInd].visibleToEnemy) {
							dot.losAlpha += deltaTime/MonoBehaviourSingleton<UnitPreference>.instance.unitAlphaAppearTime;
							if (dot.losAlpha > 1f) {
								dot.losAlpha = 1f;
							}
						}
						else {
							dot.losAlpha -= deltaTime/MonoBehaviourSingleton<UnitPreference>.instance.unitAlphaDisappearTime;
							if (dot.losAlpha < 0f) {
								dot.losAlpha = 0f;
							}
						}
					}

					minEdgeFactor = dot.losAlpha;
				}
				else if (!isEnemy && i >= data.dismountDots && data.dismountDots>0) {
					dot.renderAlpha += RuntimeVars.deltaTime*
					                   (!data.enableDismounting
						                   ? -1
						                   : 1)/Config.gameSettings.unitSettings.cavalry.dismountDuration;
					dot.renderAlpha = Mathf.Clamp01(dot.renderAlpha);
					dot.losAlpha = dot.renderAlpha;
					minEdgeFactor = dot.renderAlpha;
				}
				else {
					dot.losAlpha = 1f;
				}

				dot.renderAlpha = minEdgeFactor;
				if (minEdgeFactor > 0f) {
					amountOfVisible++;
					if (dot.showHightlight) {
						amountOfVisibleHighlights++;
					}
				}
			}
		}

		// Dots between aliveDots and renderDots are dying; they are drawn while their alpha
		// remains above 0, but they have no highlight.
		for (var i = data.aliveDots; i < data.renderDots; i++) {
			if (data.dots[i].renderAlpha > 0f) {
				amountOfVisible++;
			}
		}

		//allocate the amount of dots we already know
		var rendererdDots = RenderManager<UnitSprites>.instance.AllocateRender(dotsMaterialKey, amountOfVisible);
		var verts = rendererdDots.verts;
		// Writing starts at the buffer's current vertex count, so several units can append to the
		// same allocation.
		var vertOffset = rendererdDots.numVerts;

		//get atlases
		var isArtillery = data.kind == EUnitKind.Artillery;
		// Must run before the second pass, because it sets each dot's frame and may shrink
		// data.renderDots.
		UpdateAnimations();

		var usingMask = true;

		var atlas = Config.masks.artillery;

		// Cavalry, general, supply and artillery use a mask atlas; other kinds use no mask, which
		// forces rotation index 0 below.
		switch (data.kind) {
			case EUnitKind.Supply:
				atlas = Config.masks.supply;
				break;
			case EUnitKind.General:
			case EUnitKind.Cavalry:
				atlas = Config.masks.cavalry;
				break;
			case EUnitKind.Artillery:
				atlas = Config.masks.artillery;
				break;
			default:
				usingMask = false;
				break;
		}

		for (var index = 0; index < data.renderDots; index++) {
			var dot = data.dots[index];

			//update masks
			if (isArtillery) {
				switch (dot.animation) {
					case EAnimation.Run:
						atlas = Config.masks.artilleryLimbering;
						break;
					case EAnimation.Walk:
						atlas = Config.masks.artilleryWalk;
						break;
					case EAnimation.Reload:
						atlas = Config.masks.artilleryReload;
						break;
					default:
						atlas = Config.masks.artillery;
						break;
				}
			}

			var alpha = dot.renderAlpha;

			if (alpha <= 0f) {
				continue;
			}

			var x = dot.pos.x + dot.currentDeadOffset.x;
			var y = dot.pos.y + dot.currentDeadOffset.y;
			var frame = dot.frame;

			// Dots that do not fit in the allocated buffer are skipped instead of being written
			// past its end.
			if (vertOffset >= rendererdDots.normals.Length) {
				continue;
			}

			// The normals channel carries each corner's frame UV in x and y and the dot's alpha in
			// z.
			rendererdDots.normals[vertOffset].x = frame.UV[0].x;
			rendererdDots.normals[vertOffset].y = frame.UV[0].y;
			rendererdDots.normals[vertOffset].z = alpha;

			rendererdDots.normals[vertOffset + 1].x = frame.UV[1].x;
			rendererdDots.normals[vertOffset + 1].y = frame.UV[1].y;
			rendererdDots.normals[vertOffset + 1].z = alpha;

			rendererdDots.normals[vertOffset + 2].x = frame.UV[2].x;
			rendererdDots.normals[vertOffset + 2].y = frame.UV[2].y;
			rendererdDots.normals[vertOffset + 2].z = alpha;

			rendererdDots.normals[vertOffset + 3].x = frame.UV[3].x;
			rendererdDots.normals[vertOffset + 3].y = frame.UV[3].y;
			rendererdDots.normals[vertOffset + 3].z = alpha;

			//fetch offsets
			var lOffset = frame.lOffset;
			var rOffset = frame.rOffset;
			var dOffset = frame.dOffset;
			var uOffset = frame.uOffset;

			var rotationIndex = usingMask ? dot.rotationIndex : 0;

			var uv = !dot.isMasked ? atlas.uvWhite : atlas.sectors[rotationIndex].uv;

			var relativeWidth = !dot.isMasked ? atlas.whiteRelWidth : atlas.relWidth;

			var relativeHeight = !dot.isMasked ? atlas.whiteRelHeight : atlas.relHeight;

			// Takes the centre of the mask sector, then stretches it by the frame's edge offsets
			// scaled to half the sector's relative size.
			var middlePoint = 0.25f * (uv[0].x + uv[1].x + uv[2].x + uv[3].x);
			var middlePoint1 = 0.25f * (uv[0].y + uv[1].y + uv[2].y + uv[3].y);

			var uvLeft = middlePoint + lOffset * relativeWidth * 0.5f;
			var uvRight = middlePoint - rOffset * relativeWidth * 0.5f;

			var uvUp = middlePoint1 + uOffset * relativeHeight * 0.5f;
			var uvDown = middlePoint1 - dOffset * relativeHeight * 0.5f;

			//revert if turn in sides 
			if (rotationIndex >= (int) ETexturedIndices.LastRight) {
				uvRight = middlePoint + rOffset * relativeWidth * 0.5f;
				uvLeft = middlePoint - lOffset * relativeWidth * 0.5f;
			}

			rendererdDots.uvMask[vertOffset].x = uvLeft;
			rendererdDots.uvMask[vertOffset].y = uvUp;

			rendererdDots.uvMask[vertOffset + 1].x = uvRight;
			rendererdDots.uvMask[vertOffset + 1].y = uvUp;

			rendererdDots.uvMask[vertOffset + 2].x = uvRight;
			rendererdDots.uvMask[vertOffset + 2].y = uvDown;

			rendererdDots.uvMask[vertOffset + 3].x = uvLeft;
			rendererdDots.uvMask[vertOffset + 3].y = uvDown;

			var dotAltitude = dot.altitude + altitudeOffset;

			var useSecondarySprites = (outOfPlay && dot.animation == EAnimation.Run)
			                          || (isCaptive &&
			                              (dot.animation == EAnimation.Captive || dot.animation == EAnimation.CaptiveIdle));
			var bParams = useSecondarySprites ? secondarySoldierBParams : soldierBParams;

			// Each corner is the dot's ground position plus its billboard corner vector scaled by
			// the frame's matching edge offset. The dot's 2D y becomes world z, and the altitude
			// becomes world y.
			verts[vertOffset].x = x + bParams[0]*lOffset;
			verts[vertOffset].y = dotAltitude + bParams[1]*uOffset;
			verts[vertOffset].z = y + bParams[2]*uOffset;
			verts[vertOffset + 1].x = x + bParams[3]*rOffset;
			verts[vertOffset + 1].y = dotAltitude + bParams[4]*uOffset;
			verts[vertOffset + 1].z = y + bParams[5]*uOffset;
			verts[vertOffset + 2].x = x + bParams[6]*rOffset;
			verts[vertOffset + 2].y = dotAltitude + bParams[7]*dOffset;
			verts[vertOffset + 2].z = y + bParams[8]*dOffset;
			verts[vertOffset + 3].x = x + bParams[9]*lOffset;
			verts[vertOffset + 3].y = dotAltitude + bParams[10]*dOffset;
			verts[vertOffset + 3].z = y + bParams[11]*dOffset;
			vertOffset += 4;
		}

		// Storing the new count makes later writers append after this unit's sprites.
		rendererdDots.numVerts = vertOffset;
		RenderManager<UnitSprites>.instance.UpdateTintColor(dotsMaterialKey, RuntimeVars.unitLightColor);

		// Stored last, so the next call's line-of-sight fade measures the time since this whole
		// update.
		lastUpdateSpritesTime = RuntimeVars.realtimeSinceStartup;
	}

	/// <summary>
	/// Turning rendering off zeroes both visible counts, so highlight allocation gets nothing until
	/// sprites are counted again.
	/// </summary>
	public bool RenderDots {
		get { return renderDots; }
		set {
			if (renderDots != value) {
				if (!value) {
					amountOfVisible = 0;
					amountOfVisibleHighlights = 0;
				}

				renderDots = value;
			}
		}
	}

	/// <summary>
	/// Chooses each drawable dot's current frame and moves finished one-shot animations on to their
	/// next state.
	/// </summary>
	private void UpdateAnimations() {
		var animationFps = MonoBehaviourSingleton<UnitPreference>.instance.unitAnimationFPS;
		// Scale animation frame rate for compressed battles
		if (RuntimeVars.timeScale > 0f) animationFps /= RuntimeVars.timeScale;
		
		var time = RuntimeVars.time;

		var minDotX = float.MaxValue;
		var minDotY = float.MaxValue;
		var maxDotX = float.MinValue;
		var maxDotY = float.MinValue;

		// Walks backward so that a dead dot at the end of the render range can be removed, letting
		// the dot before it become the last one and be removed in the same pass.
		for (var di = data.renderDots - 1; di >= 0; di--) {
			var dot = data.dots[di];
			if (dot.renderAlpha <= 0f) {
				continue;
			}

			var clip = packs[(int) dot.animation].clips[dot.rotationIndex];
			var spf = 1/animationFps; //animation time spent per frame

			// The frame is rounded from elapsed time. For example, at 10 fps (0.1 s per frame),
			// 0.26 s after the start gives 2.6 + 0.5, which truncates to frame 3; a positive
			// offset time moves the start earlier.
			var currentFrame = (int) ((time - (dot.animationStartTime - dot.animationOffsetTime))/spf + 0.5f);

			var dotFinishedAnimation = false;

			// A start still in the future plays Idle at the mirrored frame count instead of a
			// negative index.
			if (currentFrame < 0) {
				//means animation have not started yet
				clip = packs[(int) EAnimation.Idle].clips[dot.rotationIndex];
				currentFrame = -currentFrame;
			}

			// Looping clips wrap around; other clips hold their last frame and are flagged as
			// finished.
			if (currentFrame >= clip.frames.Length) {
				//means animation is about to end
				if (clip.loop) {
					currentFrame %= clip.frames.Length;
				}
				else {
					currentFrame = clip.frames.Length - 1;
					dotFinishedAnimation = true; //means animation is over and will stuck on last frame
				}
			}

			dot.frame = clip.frames[currentFrame];

			//calculate x borders
			var dotX = dot.pos.x;
			if (dotX < minDotX) {
				minDotX = dotX;
			}

			if (dotX > maxDotX) {
				maxDotX = dotX;
			}

			//calculate y borders
			var dotY = dot.pos.y;
			if (dotY < minDotY) {
				minDotY = dotY;
			}

			if (dotY > maxDotY) {
				maxDotY = dotY;
				}

			if (!dotFinishedAnimation) {
				continue;
			}

			//animation finished check
			switch (dot.animation) {
				case EAnimation.Shoot:
					dot.animation = EAnimation.Reload;
					dot.animationStartTime = time;
					dot.animationOffsetTime = 0;
					break;
				case EAnimation.Melee:
					dot.animation = EAnimation.Charge;
					dot.animationStartTime = time;
					dot.animationOffsetTime = 0;
					break;
				case EAnimation.CrewDeath:
				case EAnimation.Death:
					// A dying dot is handed to the dead-dot renderer only when it is ready and is
					// currently the last rendered dot, which keeps the dots array contiguous.
					if (dot.readyToRemove && di + 1 == data.renderDots) {
						data.renderDots--;
						DeadDotsRenderer.instance.AddDot(dot, ref deadSoldierBParams, data.side, dot.deathAnimation, altitudeOffset);
						data.dots[di] = null;
					}

					break;
			}
		}
	}

	/// <summary>
	/// Builds corner offsets for a quad lying flat on the XZ plane, with width along x and height
	/// along z.
	/// </summary>
	public static float[] GroundBillboardParams(float width, float height) {
		var normal = Vector3.forward;
		var right = Vector3.left*(width*0.5f);
		normal *= height*0.5f;

		var v0 = normal - right;
		var v1 = normal + right;
		var v2 = -normal + right;
		var v3 = -normal - right;

		return new[] {
			v0.x, v0.y, v0.z,
			v1.x, v1.y, v1.z,
			v2.x, v2.y, v2.z,
			v3.x, v3.y, v3.z
		};
	}

	/// <summary>
	/// Builds corner offsets for a quad facing the scene camera, with height along the camera's up
	/// vector and width along its right vector.
	/// </summary>
	private static float[] BillboardParams(float width, float height) {
		var normal = RuntimeVars.sceneCamera.transform.up;
		var right = RuntimeVars.sceneCamera.transform.right*(width*0.5f);
		normal *= height*0.5f;

		var v0 = normal - right;
		var v1 = normal + right;
		var v2 = -normal + right;
		var v3 = -normal - right;

		return new[] {
			v0.x, v0.y, v0.z,
			v1.x, v1.y, v1.z,
			v2.x, v2.y, v2.z,
			v3.x, v3.y, v3.z
		};
	}

	/// <summary>
	/// Drops every pending shot that has not fired yet.
	/// </summary>
	public void StopAttackEffects() {
		shootEffects.Clear();
	}

	/// <summary>
	/// Schedules shots for one volley at random start times within the given duration. The number
	/// of shooters is ceil(alive × friendlyFireModifier); for example, 40 alive at 0.25 gives 10.
	/// </summary>
	public void SetupAttackEffects(float dist, float duration, UnitModel target, float friendlyFireModifier) {
		shootDist = dist;
		
		var time = RuntimeVars.time;
		var totalAliveDots = data.aliveDots;
		var showDots = Mathf.CeilToInt(totalAliveDots*friendlyFireModifier);

		if (data.kind == EUnitKind.Infantry) {
			var fortification = data.Fortification;
			if (fortification != null) {
				// Garrisoned infantry only shoot from dots that have a placeholder, and their
				// shooter count is also scaled by the fortification's shoot frequency.
				totalAliveDots = Mathf.Min(totalAliveDots, fortification.placeholders.Length);
				showDots = Mathf.CeilToInt(totalAliveDots*friendlyFireModifier*fortification.infantryShootFrequency);
			}
		}

		tmpDots.Clear();

		for (var index = 0; index < totalAliveDots; index++) {
			var dot = data.dots[index];
			if (dot.animation == EAnimation.Aiming) {
				tmpDots.Add(dot);
			}
		}

		//iterate and add shoot effects, to random aiming bullets
		while (showDots > 0 && tmpDots.Count > 0) {
			var randomIndex = Random.Range(0, tmpDots.Count);

			var effect = new ShootEffect {startTime = time + RandomHelper.Range(0, duration), dot = tmpDots[randomIndex], target =  target};

			shootEffects.Add(effect);
			tmpDots.RemoveAt(randomIndex);
			showDots--;
		}

		// if there are no aiming units, use other allowable units
		if (showDots > 0) {
			tmpDots.Clear();
			for (var index = 0; index < totalAliveDots; index++) {
				var dot = data.dots[index];
				if (dot.animation != EAnimation.Aiming) {
					tmpDots.Add(dot);
				}
			}
			while (showDots > 0) {
				var randomIndex = Random.Range(0, tmpDots.Count);
			
				var effect = new ShootEffect {startTime = time + RandomHelper.Range(0, duration), dot = tmpDots[randomIndex], target =  target};
			
				shootEffects.Add(effect);
				tmpDots.RemoveAt(randomIndex);
				showDots--;
			}
		}
		tmpDots.Clear();
	}

	/// <summary>
	/// Fires every due shot: it starts the dot's Shoot animation, plays the shot effect at the dot,
	/// and plays muzzle sounds there.
	/// </summary>
	public void UpdateAttackEffects() {
		var time = RuntimeVars.time;

		// Iterating backward lets RemoveAt run without skipping the next entry.
		for (var index = shootEffects.Count - 1; index >= 0; index--) {
			if (shootEffects[index].startTime > time) {
				continue;
			}

			var shot = shootEffects[index];
			shootEffects.RemoveAt(index);
			// Shots from dots that have started dying are dropped without any effect.
			if (shot.dot.animation == EAnimation.Death || shot.dot.animation == EAnimation.CrewDeath) {
				continue;
			}

			shot.dot.animationStartTime = time;
			shot.dot.animationOffsetTime = 0;
			shot.dot.animation = EAnimation.Shoot;

			// The shot origin is the dot's ground position, lifted by its altitude plus the unit
			// kind's height offset.
			var position = new Vector3(shot.dot.pos.x, shot.dot.altitude + GetAltitudeOffset(data), shot.dot.pos.y);

			// Ships and trains use their own render alpha to decide whether the effect is visible;
			// other units need the dot's line-of-sight alpha above 0.1.
			bool renders;
			if (data.Type == EUnitType.Ship) {
				renders = ((ShipModel) data).RenderAlpha > 0;
			}
			else if (data.Type == EUnitType.Train) {
				renders = ((TrainModel) data).RenderAlpha > 0;
			}
			else {
				renders = (shot.dot.losAlpha > 0.1f);
			}
			MonoBehaviourSingleton<EffectsRenderer>.instance.PlayAtPosition(data.kind, position, data.shootDirection, data.entProps.regimentSize, shootDist, data.shootType, impactSoundEffect, shot.target, renders);

			if (muzzleSoundEffect != null) {
				var count = muzzleSoundEffect.Length;
				for (var i = 0; i < count; i++) {
					muzzleSoundEffect[i].PlayAt(position);
				}
			}
		}
	}

	/// <summary>
	/// Turns an artillery unit into infantry. Every rendered dot is handed to the dead-dot renderer
	/// as artillery crew, the sprite sizes, appearance, animations and material switch to infantry,
	/// and each surviving dot becomes four soldiers standing at its position.
	/// </summary>
	public void DropGuns() {
		//mark all major dots as dead. But render it as crew of ArtilleryCrewType
		for (var di = 0; di < data.renderDots; di++) {
			var dot = data.dots[di];
			DeadDotsRenderer.instance.AddDot(dot, ref deadSoldierBParams, data.side, EDeathAnimation.ArtillerCrew, altitudeOffset);
		}

		//change entity to infantry
		var entity = Entity.Load(data.side + EUnitKind.Infantry.ToString());
		soldierBParams = BillboardParams(entity.properties.regimentSize.x, entity.properties.regimentSize.y);
		secondarySoldierBParams = BillboardParams(entity.properties.secondaryRegimentSize.x,
			entity.properties.secondaryRegimentSize.y);

		//change appearance
		var appearance = MonoBehaviourSingleton<UnitPreference>.instance.AppearanceForKind(EUnitKind.Infantry);
		shadowBParams = GroundBillboardParams(appearance.shadowSize.x, appearance.shadowSize.y);
		highlightBParams = GroundBillboardParams(appearance.hightlightSize.x, appearance.hightlightSize.y);

		//update animations
		var animations = (data.side == ESide.South ? appearance.southAnimations : appearance.northAnimations);
		// Idle and Walk prefer the captive animations, falling back to the normal ones.
		packs[(int) EAnimation.Idle] = animations.captiveIdle ?? animations.idle;
		packs[(int) EAnimation.Walk] = (animations.captive ?? animations.walk) ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.Run] = animations.run ?? packs[(int) EAnimation.Walk];
		packs[(int) EAnimation.Shoot] = animations.shoot ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.Melee] = animations.melee ?? packs[(int) EAnimation.Walk];
		packs[(int) EAnimation.Death] = animations.death ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.CrewDeath] =
			(animations.crewDeath ?? packs[(int) EAnimation.Death]) ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.Reload] = animations.reload ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.Charge] = animations.charge ?? packs[(int) EAnimation.Run];
		packs[(int) EAnimation.Aiming] = animations.aiming ?? packs[(int) EAnimation.Charge];
		packs[(int) EAnimation.Fallback] = animations.fallback ?? packs[(int) EAnimation.Run];
		packs[(int) EAnimation.CaptiveIdle] = animations.captiveIdle ?? packs[(int) EAnimation.Idle];
		packs[(int) EAnimation.Captive] = animations.captive ?? packs[(int) EAnimation.Walk];

		packs[(int) EAnimation.Idle].mat.mainTexture.mipMapBias = -1;

		dotsMaterialKey = RenderManager<UnitSprites>.instance.GetKeyForMaterial(packs[(int) EAnimation.Idle].mat, 4000,
			"UnitRenderer", "UltimateGenerals/UnitLight");
		RenderManager<UnitSprites>.instance.ConfigureLightmap(dotsMaterialKey);

		//set up new regiments. 
		var aliveDotsAfterDamage = data.aliveDots*4;
		if (data.maxDots < aliveDotsAfterDamage) {
			data.IncreaseMaxDotsCount(aliveDotsAfterDamage);
		}

		//fill new alive dots with instances
		for (var i = data.aliveDots; i < aliveDotsAfterDamage; i++) {
			if (data.dots[i] == null) {
				data.dots[i] = new Dot();
			}
			else {
				data.dots[i].Clear();
			}
		}

		//increase amount of dots
		for (var i = data.aliveDots - 1; i >= 0; i--) {
			var position = data.dots[i].pos;
			for (var j = 4 - 1; j >= 0; j--) {
				data.dots[i*4 + j].pos = position;
			}
		}

		data.aliveDots = data.renderDots = aliveDotsAfterDamage;

		//apply units data
		data.entity = entity;
		data.appearance = appearance;
		// The formation is rebuilt after the entity and appearance are swapped, so it uses the
		// infantry data.
		data.regimentModifier.RebuildFormation();
	}

	//data for arrows logic
	public bool IsRunningArrow {
		set { arrow.IsRunning = value; }
	}

	/// <summary>
	/// The move arrow advances by the distance travelled only once SetArrowData has given it a
	/// path; the attack arrow is updated with zero distance.
	/// </summary>
	public void UpdateArrow(float passedDist) {
		if (hasMoveArrow) {
			arrow.Update(passedDist);
		}

		attackArrow.Update(0);
	}

	public void HideArrow() {
		arrow.Hide();
		attackArrow.Hide();
	}

	/// <summary>
	/// The attack arrow is cleaned only while the last SetArrowData call left it active.
	/// </summary>
	public void CleanupArrow() {
		arrow.Cleanup();

		if (isAttackArrow) {
			attackArrow.Cleanup();
		}
	}

	public void FadeoutArrow() {
		if (hasMoveArrow) {
			arrow.Fadeout(data.movementMode == EMovementMode.Run);
		}

		if (isAttackArrow) {
			attackArrow.Fadeout(data.movementMode == EMovementMode.Run);
		}
	}

	/// <summary>
	/// Set by SetArrowData. isAttackArrow is true only while an attack segment was split off the
	/// path, and hasMoveArrow becomes true once a move arrow is initialised.
	/// </summary>
	private bool isAttackArrow;
	private bool hasMoveArrow;
	private Arrow arrow;
	private Arrow attackArrow;

	private readonly bool isGeneral;
	
	/// <summary>
	/// Splits a path into a move arrow and a trailing attack arrow covering the last
	/// moveDistToAttack of the path.
	/// </summary>
	public void SetArrowData(List<Vector2> points, Vector2 offset,
		bool autoFadeout, bool isAttack, bool isRun, bool interpolate = false) {
		// The path is copied first, because it is modified below and the caller's list must stay
		// untouched.
		points = new List<Vector2>(points);

		isAttackArrow = isAttack && !data.isMeleeOnly;
		var totalDistance = 0f;
		for (var i = 0; i < points.Count - 1; i++) {
			totalDistance += (points[i] - points[i + 1]).magnitude;
		}

		if (isAttackArrow) {
			var neighbor = data.target == null ? null : data.GetNeighbor(data.target);
			data.moveDistToAttack = 0f;
			// If the target is not already within range, the attack stretch is the distance to the
			// path's end, capped at the effective range.
			if (neighbor == null || (neighbor.inRangeArea & ERange.InRangeAttackArea) == 0) {
				data.moveDistToAttack = UnitUtil.VisibleDistanceTo(data.Position, points[points.Count - 1].ConvertPos());
				if (data.moveDistToAttack > data.effectiveRange) {
					data.moveDistToAttack = data.effectiveRange;
				}
			}

			if (data.moveDistToAttack > 0f) {
				var distToLast = data.moveDistToAttack;
				var lastIndex = points.Count - 1;
				var attackArrowPoints = new List<Vector2> {points[lastIndex]};
				// Walks back from the end, cutting a segment where the remaining distance runs
				// out. For example, with points (0,0) and (100,0) and a distance of 30, the point
				// (70,0) is inserted; the move path becomes (0,0)–(70,0) and the attack path
				// (70,0)–(100,0).
				while (distToLast > 0f && lastIndex > 0) {
					var nv = points[lastIndex - 1] - points[lastIndex];
					var nvm = nv.magnitude;
					if (nvm > distToLast) {
						var newLastPoint = points[lastIndex] + nv*distToLast/nvm;
						attackArrowPoints.Add(newLastPoint);
						points.Insert(lastIndex++, newLastPoint);
						break;
					}

					distToLast -= nvm;
					attackArrowPoints.Add(points[--lastIndex]);
				}

				points.RemoveRange(lastIndex, points.Count - lastIndex);
				// The attack points were collected from the end backward, so they are reversed to
				// run forward.
				attackArrowPoints.Reverse(0, attackArrowPoints.Count);
				attackArrow.Init(attackArrowPoints, offset, autoFadeout, true, isRun, 1f, 0f, interpolate);
			}
			else {
				isAttackArrow = false;
			}
		}

		if (points.Count > 1) {
			//fix the first arrow to not be too short
			if (isAttackArrow) {
				var lengthOfMoveArrow = totalDistance - data.moveDistToAttack;
				// When an attack follows, a move arrow shorter than 30 has its first point pushed
				// back 30 along the path's starting direction.
				if (lengthOfMoveArrow < 30f) {
					var normal = points[0] - points[1];
					points[0] += normal.normalized*30f;
				}
			}


			hasMoveArrow = true;
			arrow.Init(points, offset, autoFadeout, isAttack, isRun,
				(isAttackArrow ? 0.5f : 1f), MonoBehaviourSingleton<UnitPreference>.instance.startArrowOffset,
				interpolate);
		}
	}
}
}
