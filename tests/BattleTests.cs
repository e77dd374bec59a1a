/*
 * Tests single battle rules in isolation, building only the objects each rule reads. The helpers
 * set the static singletons the code under test uses, and make units with GetUninitializedObject
 * so no constructor or Unity lifecycle runs. Each test then fills the fields its rule touches and
 * compares results against hand-worked numbers: mission goal logic, angle sectors, group formation
 * offsets, fatigue and morale rates, line-of-sight data, cover and damage booking. Because the
 * singletons are static, every test must set the ones it needs before calling in. The attack-side
 * test instead boots the full scene.
 */
using System.Runtime.CompilerServices;
using GOAP;
using GOAP.Action;
using MapPoint;
using UnityEngine;
using Xunit;

public class BattleTests : EngineTest
{
	/// <summary>The battle object with its mission manager and a mission, as the battle scene holds them; game time runs at real time.</summary>
	static MissionDefinition Battle()
	{
		RuntimeVars.playerSide = ESide.North;
		RuntimeVars.startMode = EStartMode.HistoricalBattle;
		Config.gameSettings = ScriptableObject.CreateInstance<GameSettings>();
		// A ratio of 1 makes game time advance at the same rate as real time.
		Config.gameSettings.other.gameTimeRatio = 1f;
		var battle = new GameObject("Battle").AddComponent<BattleLogic>();
		// Set by hand so that code reading BattleLogic.instance finds this object.
		BattleLogic.instance = battle;
		battle.missionManager = battle.gameObject.AddComponent<MissionManager>();
		ObjectivesManager.instance = new ObjectivesManager();
		return new GameObject("Mission").AddComponent<MissionDefinition>();
	}

	static MissionDefinition.Goal Goal(MissionGoal.Base[] or = null, MissionGoal.Base[] and = null, MissionGoal.Base[] not = null)
	{
		// Null groups become empty arrays, so goal evaluation always gets arrays and never null.
		return new MissionDefinition.Goal { orObjectives = or ?? new MissionGoal.Base[0], andObjectives = and ?? new MissionGoal.Base[0], notObjectives = not ?? new MissionGoal.Base[0] };
	}

	/// <summary>A unit as the battle keeps it for these rules: position, facing and the rect that Regiment builds (corners, then the front edge found along the facing).</summary>
	static T Unit<T>(float x, float z, float dirZ = 1f, float width = 40f, float depth = 20f) where T : UnitModel
	{
		// GetUninitializedObject skips constructors and field initializers. Every field the rules
		// read must therefore be set below; the rest stay null or zero.
		var unit = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
		unit.flags = new bool[(int)EUnitState.MaxSize];
		// The array is sized 6 by 5 and indexed by attack side, then attack type, as the damage
		// test reads it.
		typeof(UnitModel).GetField("damagePerAttackSide").SetValue(unit, new float[6, 5]);
		unit.currentFrameData = new UnitModel.FrameData();
		unit.skillData = new SkillData();
		unit.actions = new System.Collections.Generic.List<IAction>();
		unit.position = new Vector3(x, 0f, z);
		unit.dir = new Vector3(0f, 0f, dirZ);
		unit.rect = new RotatedRect();
		float w = width / 2f, d = depth / 2f;
		var center = new Vector2(x, z);
		var size = new Vector2(width, depth);
		// Corners go clockwise from front-right. For example, x 0, z 0, width 40 and depth 20 give
		// (20,10), (20,-10), (-20,-10) and (-20,10).
		unit.rect.Update(new[] { new Vector2(x + w, z + d), new Vector2(x + w, z - d), new Vector2(x - w, z - d), new Vector2(x - w, z + d) }, ref center, ref size);
		// Must run after Update so the front edge is picked from corners that already exist.
		unit.rect.UpdateFrontIndex(unit.dir);
		return unit;
	}

	[Fact]
	public void MissionGoalGroupsAndTheStopFirstRuleDecideVictoryOrDefeat()
	{
		MissionDefinition mission = Battle();
		MissionGoal.Base Made(MissionGoal.EState state)
		{
			var g = new GameObject().AddComponent<MissionGoal.LevelTime>();
			// Disabled so the component cannot recompute State while the test sets it by hand.
			g.enabled = false;
			g.State = state;
			return g;
		}
		MissionGoal.Base done = Made(MissionGoal.EState.Complete), open = Made(MissionGoal.EState.Current);

		// An or group holds when any of its members is complete.
		Assert.True(Goal(or: new[] { open, done }).State);
		// Every group must hold: the or group passes, but the and group contains an open goal, so
		// the whole goal fails.
		Assert.False(Goal(or: new[] { done }, and: new[] { done, open }).State);
		Assert.True(Goal(and: new[] { done, done }, not: new[] { open }).State);
		// A not group fails as soon as one of its goals is complete.
		Assert.False(Goal(not: new[] { done }).State);
		// A goal with all groups empty counts as not reached.
		Assert.False(Goal().State);

		mission.win = Goal(or: new[] { done });
		mission.loss = Goal(and: new[] { done });
		// Win and loss both hold here. Without checkStopFirst the result is Victory; with it set,
		// the loss is checked first and gives Defeat.
		mission.UpdateState();
		Assert.Equal(MissionDefinition.EState.Victory, mission.state);
		mission.checkStopFirst = true;
		mission.UpdateState();
		Assert.Equal(MissionDefinition.EState.Defeat, mission.state);
		// Once the loss goal no longer holds, the stop-first check lets Victory through.
		mission.loss = Goal(not: new[] { done });
		mission.UpdateState();
		Assert.Equal(MissionDefinition.EState.Victory, mission.state);
	}

	[Fact]
	public void AttackSideFollowsWhereTheAttackerStandsAgainstTheTargetsFacing()
	{
		BattleRunTests.StartShiloh();
		// Looks a unit up by strID among the live units only.
		UnitModel Of(string strID) => System.Linq.Enumerable.Single(System.Linq.Enumerable.Take(UnitManager.instance.units, UnitManager.instance.unitsCount), unit => unit.strID == strID);
		UnitModel division = Of("NorthFirstDivision"), enemy = Of("SouthFirstDivision");

		// The Union division faces the Confederates: their division ahead, its own supply wagons behind, its horse on
		// the left, its guns on the right (near enough for the flank to count).
		Assert.Equal(EAttackSide.AttackedInFront, RangeAttack.GetAttackSide(enemy, division));
		Assert.Equal(EAttackSide.AttackedInRear, RangeAttack.GetAttackSide(Of("NorthFirstSupply"), division));
		Assert.Equal(EAttackSide.AttackedInFlankLeft, RangeAttack.GetAttackSide(Of("NorthFirstCavalry"), division));
		Assert.Equal(EAttackSide.AttackedInFlankRight, RangeAttack.GetAttackSide(Of("NorthFirstCorpsArtillery"), division));
		// The Confederate division faces the other way, so the Union is in its front.
		Assert.Equal(EAttackSide.AttackedInFront, RangeAttack.GetAttackSide(division, enemy));
		Assert.Equal(EAttackSide.AttackedInRear, RangeAttack.GetAttackSide(Of("SouthFirstSupply"), enemy));
	}

	[Fact]
	public void SectorsNormalizeAcrossZeroMergeSplitAndFillSmallGaps()
	{
		var s = new Sectors();
		// The sector crosses zero, so it covers 270 to 360 and 0 to 90, a total of 180. Angle 300
		// falls inside it and 180 does not.
		s.AddSector(new Sectors.Sector(-90f, 90f));
		Assert.Equal(180f, s.GetTotalAngle());
		Assert.True(s.IsInside(300f));
		Assert.False(s.IsInside(180f));

		// Adding 80 to 120 extends the part above zero to 0 to 120, for a total of 90 + 120 = 210.
		// The zero-crossing range stays stored as two pieces.
		s.AddSector(new Sectors.Sector(80f, 120f));
		Assert.Equal(2, s.sectorsCount);
		Assert.Equal(210f, s.GetTotalAngle());

		// Removing 150 to 200 overlaps nothing, so it returns false. Removing 30 to 60 splits 0 to
		// 120 into 0 to 30 and 60 to 120, for a total of 90 + 30 + 60 = 180. The largest gap is
		// then 120 to 270, which is 150.
		Assert.False(s.RemoveSector(new Sectors.Sector(150f, 200f)));
		Assert.True(s.RemoveSector(new Sectors.Sector(30f, 60f)));
		Assert.False(s.IsInside(45f));
		Assert.Equal(180f, s.GetTotalAngle());
		Assert.Equal(150f, s.MaxGap);

		// Coverage fills gaps narrower than 40 inside the set itself. The 30-degree gap closes,
		// the total returns to 210, and 45 is inside afterwards.
		Assert.Equal(210f, s.Coverage(40f));
		Assert.True(s.IsInside(45f));

		var full = new Sectors();
		// A sector spanning a full turn leaves no gap at all.
		full.AddSector(new Sectors.Sector(10f, 370f));
		Assert.Equal(0f, full.MaxGap);
	}

	[Fact]
	public void EnemiesOnEverySideLeaveNoGapToEscapeThrough()
	{
		var unit = Unit<InfantryModel>(0f, 0f);
		var around = new Sectors();
		// The 200-wide unit 100 ahead covers about 2·atan(100/90), roughly 96 degrees, so the gap
		// is about 264. Its sector is centred on the forward direction, so it straddles 0 and 359.
		around.MergeFrom(UnitUtil.GetSectors(unit, Unit<InfantryModel>(0f, 100f, width: 200f)));
		Assert.InRange(around.MaxGap, 263f, 265f);
		Assert.True(around.IsInside(0f) && around.IsInside(359f));

		around.MergeFrom(UnitUtil.GetSectors(unit, Unit<InfantryModel>(100f, 0f, width: 20f, depth: 200f)));
		around.MergeFrom(UnitUtil.GetSectors(unit, Unit<InfantryModel>(0f, -100f, width: 200f)));
		around.MergeFrom(UnitUtil.GetSectors(unit, Unit<InfantryModel>(-100f, 0f, width: 20f, depth: 200f)));
		// With walls ahead, right, behind and left, the covered angles join into a full turn.
		Assert.Equal(0f, around.MaxGap);
	}

	static T Inactive<T>() where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		// The GameObject is deactivated before AddComponent, so Unity holds back Awake and
		// OnEnable and only the fields set by the test are in play.
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	[Fact]
	public void GroupFormationPutsEachKindInItsRowNearestUnitsInNearestPlacesCentredOnTheTarget()
	{
		var entity = Inactive<Entity>();
		entity.columnSpacing = 5f;
		entity.lineSpacing = 10f;
		entity.lineSpacingCorrection = new float[0];
		InfantryModel Unit(EUnitKind kind, float x, int dots)
		{
			var u = Unit<InfantryModel>(x, 0f);
			u.kind = kind;
			u.entity = entity;
			u.aliveDots = dots;
			return u;
		}
		var right = Unit(EUnitKind.Infantry, 100f, 40);
		var left = Unit(EUnitKind.Infantry, -100f, 40);
		var guns = Unit(EUnitKind.Artillery, 0f, 10);
		var rows = new[]
		{
			new GroupFormationData.Row { placeholders = new[] { new GroupFormationData.Placeholder { kind = new[] { EUnitKind.Infantry } }, new GroupFormationData.Placeholder { kind = new[] { EUnitKind.Infantry } } } },
			new GroupFormationData.Row { placeholders = new[] { new GroupFormationData.Placeholder { kind = new[] { EUnitKind.Artillery } } } },
		};
		GroupFormation formation = GroupFormation.Create(rows, 20f, 20f, 20f, "test");

		// Units are passed in mixed order, to show that assignment goes by kind and by distance to
		// each placeholder, not by list position. The target is the origin, facing +z.
		formation.Assign(new System.Collections.Generic.List<UnitModel> { guns, right, left }, Vector2.zero, new Vector2(0f, 1f));

		// The left unit, at x -100, takes the first infantry placeholder because it is the nearer
		// one.
		Assert.Same(left, formation.rows[0].placeholders[0].assignedUnit);
		// Infantry sits 20 ahead of the target and the artillery row 25 behind it, with the
		// infantry pair placed evenly about x 0.
		Assert.Equal(new Vector2(-45f, 20f), formation.GetUnitPlaceholder(left).assignedOffset);
		Assert.Equal(new Vector2(45f, 20f), formation.GetUnitPlaceholder(right).assignedOffset);
		Assert.Equal(new Vector2(0f, -25f), formation.GetUnitPlaceholder(guns).assignedOffset);
		Assert.Same(formation, guns.groupFormation);

		// Removing a unit clears the link on both sides: the unit's groupFormation and the
		// placeholder that held it.
		formation.RemoveUnit(right);
		Assert.Null(right.groupFormation);
		Assert.Null(formation.GetUnitPlaceholder(right));
	}

	[Fact]
	public void FatigueRunsAtTheStaminaScaledRateAndPicksTheModifiersOfItsLevel()
	{
		UnitPreference preferences = UnitPreference.instance = Inactive<UnitPreference>();
		var flat = new AnimationCurve();
		preferences.fatigueStaminaBonus = new UnitPreference.FatigueStaminaBonus { regeneration = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 3f)), walking = flat, running = flat, charging = flat, meleeCombat = flat, shooting = flat, reloading = flat };
		preferences.fatigueThreshold = new UnitPreference.FatigueThreshold { fresh = 0.8f, warmedUp = 0.6f, tired = 0.4f, veryTired = 0.2f };
		preferences.fatigueModifiers = new FatigueModifiersProperties();
		var unit = Unit<InfantryModel>(0f, 0f);
		unit.entity = Inactive<Entity>();
		unit.entity.fatigueImpacts = new Entity.FatigueImpacts { regeneration = 0.01f, walking = -0.05f, running = -0.1f, meleeCombat = -0.2f, charging = -0.3f };
		unit.actualData = new BaseUnitData { stamina = 0.5f };
		unit.condition = 0.5f;
		var fatigue = new GOAP.Modifier.Fatigue(unit);

		unit.flags[(int)EUnitState.Walking] = true;
		// 0.47 is 0.5 less the walking rate of 0.05, plus regeneration of 0.01 times the
		// regeneration curve's value of 2 at stamina 0.5. The walking curve has no keys and adds
		// no bonus. That level lies between tired (0.4) and warmedUp (0.6), so the tired modifiers
		// apply.
		fatigue.Update(1f);
		Assert.Equal(0.47f, unit.condition, 4);
		Assert.Same(preferences.fatigueModifiers.tired, fatigue.Modifiers);

		unit.flags[(int)EUnitState.Running] = true;
		unit.flags[(int)EUnitState.Charging] = true;
		unit.flags[(int)EUnitState.MeleeCombat] = true;
		unit.meleeDotsCount = 5;
		unit.aliveDots = 20;
		// 0.34 is 0.47 less 0.13: running at -0.1, plus melee at -0.2 scaled by 5 of 20 dots in
		// melee (-0.05), offset by the same +0.02 of regeneration. 0.34 lies between 0.2 and 0.4,
		// so the veryTired modifiers apply.
		fatigue.Update(1f);
		Assert.Equal(0.34f, unit.condition, 4);
		Assert.Same(preferences.fatigueModifiers.veryTired, fatigue.Modifiers);

		// Ten seconds at this rate would drive the condition below zero; it stops at 0, and the
		// exhausted modifiers apply.
		fatigue.Update(10f);
		Assert.Equal(0f, unit.condition);
		Assert.Same(preferences.fatigueModifiers.exhausted, fatigue.Modifiers);
	}

	[Fact]
	public void LineOfSightRunsStayInStateOver255AndCropToTheLevelInRowOrder()
	{
		var los = Inactive<LOS>();
		los.compressedData = new[] { new LOS.CompressedData { rle = new byte[] { 255, 2, 3, 1 } } };
		// The asserts check that a run of 255 carries its state on into the next count instead of
		// switching.
		los.DecompressRLE();
		Assert.Equal(258, los.data[0].visibleIndexes.Length);
		Assert.Equal(256, los.data[0].visibleIndexes[256]);
		Assert.Equal(260, los.data[0].visibleIndexes[257]);

		var terrain = TerrainModifiersManager.instance = Inactive<TerrainModifiersManager>();
		los.tileSize = 1f;
		los.sizeScale = 1500f / 128f;
		// The terrain bounds are exactly four line-of-sight cells wide and high, matching the 4 by
		// 4 grid set next.
		terrain.terrainBoundsWidth = terrain.terrainBoundsHeight = 4 * los.sizeScale;
		los.width = los.height = 4;
		los.compressedData = new LOS.CompressedData[16];
		for (int i = 0; i < 16; i++)
		{
			los.compressedData[i] = new LOS.CompressedData { rle = new byte[] { (byte)i } };
		}
		los.compressedData[5].rle = new byte[] { 0, 6, 1 };
		los.compressedData[6].rle = new byte[] { 0, 9, 2 };
		// The bounds are centred on the middle of the grid and two cells across, so the crop keeps
		// the central 2 by 2 block. Its four entries come in row order, with visible indexes
		// renumbered to the cropped grid.
		los.SetBounds(new Bounds(new Vector3(2f * los.sizeScale, 0f, 2f * los.sizeScale), new Vector3(2f * los.sizeScale, 0f, 2f * los.sizeScale)));

		Assert.Equal(4, los.data.Length);
		Assert.Equal(new ushort[] { 1 }, los.data[0].visibleIndexes);
		Assert.Equal(new ushort[] { 2, 3 }, los.data[1].visibleIndexes);
		Assert.Equal(new ushort[] { 0, 1 }, los.data[2].visibleIndexes);
		Assert.Equal(new ushort[] { 0, 1, 2 }, los.data[3].visibleIndexes);
	}

	[Fact]
	public void CoverRaisesTheGroundIntoTheSightLineUnlessThePairIsKnownVisible()
	{
		var los = Inactive<LOS>();
		var heights = new byte[128 * 16];
		var terrain = new byte[128 * 16];
		for (int y = 0; y < 16; y++)
		{
			// Every row gets wheatfield in column 60 and forest in column 100, the two cover kinds
			// the processor may raise.
			terrain[y * 128 + 60] = (byte)ETerrain.Wheatfield;
			terrain[y * 128 + 100] = (byte)ETerrain.Forest;
		}
		// Cell 0's data lists cells 3 and 14 as visible, which is the known-visible list the
		// processor checks first.
		los.data = new[] { new LOS.Data { visibleIndexes = new ushort[] { 3, 14 } } };
		var processor = new LOSProcessor(heights, terrain, 1, los);
		var from = new System.Collections.Generic.List<UnitModel.LOSGrid> { new UnitModel.LOSGrid { index = 0 } };

		// No cover lies on the line toward cell 10, so no occluder is raised.
		processor.UpdateOccluders(from, new System.Collections.Generic.List<UnitModel.LOSGrid> { new UnitModel.LOSGrid { index = 10 } });
		Assert.Empty(processor.occluders);
		// The line toward cell 15 crosses cover, so cell 12 is raised into the sight line.
		processor.UpdateOccluders(from, new System.Collections.Generic.List<UnitModel.LOSGrid> { new UnitModel.LOSGrid { index = 15 } });
		Assert.Equal(new[] { 12 }, processor.occluders);
		// Cell 14 is known to be visible from cell 0, so its cover is not raised.
		processor.UpdateOccluders(from, new System.Collections.Generic.List<UnitModel.LOSGrid> { new UnitModel.LOSGrid { index = 14 } });
		Assert.Empty(processor.occluders);
	}

	[Fact]
	public void HitsAreBookedBySideAndTypeUpToTheHpLeftAndShakeMoraleMoreFromFlankAndRear()
	{
		UnitPreference preferences = UnitPreference.instance = Inactive<UnitPreference>();
		// A one-key curve returns 1 at every input, so each morale bonus it stands for leaves the
		// impacts unscaled.
		var one = new AnimationCurve(new Keyframe(0f, 1f));
		preferences.unitStat = ScriptableObject.CreateInstance<UnitStatSettings>();
		preferences.unitStat.killsPerEffectivity = preferences.unitStat.killsPerMelee = 1f;
		preferences.unitStat.progressMultiplier = one;
		preferences.moraleMoraleBonus = new UnitPreference.MoraleMoraleBonus { regeneration = one, getArtilleryShellDamage = one, getArtillerySolidShotDamage = one, getArtilleryCanisterDamage = one, getMeleeDamage = one, getSmallArmsDamage = one };
		preferences.moraleNumberDependencyCurve = preferences.altitudeMoraleDependency = one;
		preferences.moraleLowLevelBoost = new AnimationCurve();
		preferences.moraleThresholdModifiers = Inactive<MoraleThresholdModifiers>();
		var attacker = Unit<InfantryModel>(0f, 100f);
		float MoraleAfter(EAttackSide side, EAttackType type)
		{
			var unit = Unit<InfantryModel>(0f, 0f);
			unit.hp = 1000f;
			unit.morale = 0.8f;
			unit.moraleImpacts = new Entity.MoraleImpacts { getFrontDamage = -0.001f, getFlankDamage = -0.002f, getRearDamage = -0.003f, getOmniDirMeleeDamage = -0.004f, getSmallArmsDamage = 1f, getMeleeDamage = 1f };
			var morale = new GOAP.Modifier.Morale(unit);
			unit.DoDamage(10f, side, type, attacker);
			// Each hit is booked under its own side and type.
			Assert.Equal(10f, unit.damagePerAttackSide[(int)side, (int)type]);
			morale.Update(0.1f);
			return unit.morale;
		}

		// 10 damage times the impact of the hit's side gives the drop: front takes 0.01 off 0.8,
		// flanks 0.02, rear 0.03, and all-round melee 0.04.
		Assert.Equal(0.79f, MoraleAfter(EAttackSide.AttackedInFront, EAttackType.SmallArms), 5);
		Assert.Equal(0.78f, MoraleAfter(EAttackSide.AttackedInFlankLeft, EAttackType.SmallArms), 5);
		Assert.Equal(0.78f, MoraleAfter(EAttackSide.AttackedInFlankRight, EAttackType.Melee), 5);
		Assert.Equal(0.77f, MoraleAfter(EAttackSide.AttackedInRear, EAttackType.SmallArms), 5);
		Assert.Equal(0.76f, MoraleAfter(EAttackSide.AttackedMelee, EAttackType.Melee), 5);

		var target = Unit<InfantryModel>(0f, 0f);
		target.hp = 25f;
		float before = attacker.totalInflictedDamage;
		target.DoDamage(20f, EAttackSide.AttackedInRear, EAttackType.ArtilleryShell, attacker);
		target.DoDamage(20f, EAttackSide.AttackedInRear, EAttackType.ArtilleryShell, attacker);
		// With 25 hp, the second hit of 20 books only the 5 left. The unit's frame damage, its
		// side-and-type slot and the attacker's inflicted total all stop at 25.
		Assert.Equal(25f, target.currentFrameData.damage);
		Assert.Equal(25f, target.damagePerAttackSide[3, 3]);
		Assert.Equal(25f, attacker.totalInflictedDamage - before);
	}
}
