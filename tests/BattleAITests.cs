/*
 * Runs the battle AI's commander, planners, preconditions and mission goals through small
 * hand-built scenarios and checks which goal, order, unit state or settings they produce. Battle
 * resets the static singletons and the default AI settings, and it must run before Unit, Point or
 * any update, because those register with the UnitManager, ObjectivesManager and CommanderManager
 * it creates. Units are built without their constructors and get only the fields set in Unit, and
 * Near writes neighbor entries by hand. Dispose then clears the terrain instance and the planner
 * so the next test starts clean.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using GOAP;
using GOAP.AI;
using MapPoint;
using UnityEngine;
using Xunit;

public class BattleAITests : EngineTest
{
	/// <summary>
	/// Set by Battle; Unit writes every unit into this manager's arrays, so Battle must run first.
	/// </summary>
	UnitManager manager;
	/// <summary>
	/// The default AI settings from Battle; the settings test expects the commander to return to
	/// this very object when no mission AI goal holds.
	/// </summary>
	AISettings settings;

	/// <summary>The battle's AI as it starts: the player is North, the AI commander South, with its settings, the planners and the unit manager.</summary>
	void Battle()
	{
		// The player is North, so the South units are the AI commander's side in every scenario.
		RuntimeVars.playerSide = ESide.North;
		RuntimeVars.time = 0f;
		Config.gameSettings = ScriptableObject.CreateInstance<GameSettings>();
		settings = Config.gameSettings.ai.defaultAI = ScriptableObject.CreateInstance<AISettings>();
		settings.priorityUpdatePeriod = 50f;
		settings.distanceFactor = settings.altitudeFactor = 1000f;
		settings.basePriorityFactor = settings.relativeStrenghtFactor = settings.riskFactor = 1f;
		// Both distance thresholds are 1000, beyond every gap between units and points in these
		// tests (the largest is 500 along z).
		settings.enemiesDistanceThreshold = settings.distanceThesholdToExecute = 1000f;
		settings.enemiesStenghtFactorForReinforcement = 1f;
		settings.enemiesStenghtFactorForDefense = 0.5f;
		settings.enemiesStenghtFactorForFallback = 2f;
		settings.responseRangeFactorForAIFallback = 10f;
		Config.gameSettings.other.gameTimeRatio = 1f;
		PlayerPreferences.instance = Inactive<PlayerPreferences>();
		PlayerPreferences.instance.enableAI = true;
		UnitPreference.instance = Inactive<UnitPreference>();
		// With melee 1 on every unit and this melee power factor of 1, a unit's strength equals
		// its hp.
		UnitPreference.instance.specialModifiers = new SpecialModifiersProperties { strengthMeleePowerFactor = 1f };
		UnitPreference.instance.firearmsAIFirePowerDependency = new AnimationCurve(new Keyframe(0f, 1f));
		manager = UnitManager.instance = Inactive<UnitManager>();
		ObjectivesManager.instance = new ObjectivesManager();
		// Made without running a constructor; only the game field bounds, ±5000 on both axes, are
		// set.
		TerrainController.instance = (TerrainController)RuntimeHelpers.GetUninitializedObject(typeof(TerrainController));
		TerrainController.instance.minGameFieldPos = new Vector2(-5000f, -5000f);
		TerrainController.instance.maxGameFieldPos = new Vector2(5000f, 5000f);
		// A planner left by an earlier Battle, in a previous test or an earlier Decision call, is
		// destroyed before Init makes a new one.
		Planner.instance?.Destroy();
		Planner.Init();
		CommanderPlanner.Init();
		CommanderManager.Init();
	}

	public override void Dispose()
	{
		TerrainController.instance = null;
		// Assumes Planner.instance is set, which holds because every test here runs Battle.
		Planner.instance.Destroy();
		base.Dispose();
	}

	static void Set(object target, string field, object value)
	{
		// Looks on the runtime type only, so a private field declared on a base class is not
		// found; GetField then returns null and SetValue throws.
		target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
	}

	/// <summary>A component of the mission as the scene sets it up, its serialized fields given.</summary>
	static T Component<T>(params (string field, object value)[] fields) where T : Component
	{
		// The fields are written one by one after the component is added, in the order given.
		var component = new GameObject(typeof(T).Name).AddComponent<T>();
		foreach (var (field, value) in fields)
		{
			Set(component, field, value);
		}
		return component;
	}

	static ScoutModelInitData InitData(uint id, ESide side, ESide entitySide, float hp)
	{
		// Built without a constructor; entitySide differs from side for a unit whose entity went
		// over to the other side, the captured case in the last test, and maxHP is always 1000.
		var init = (ScoutModelInitData)RuntimeHelpers.GetUninitializedObject(typeof(ScoutModelInitData));
		init.id = id;
		init.side = side;
		init.entity = Inactive<Entity>();
		init.entity.properties = new EntityProperties { side = entitySide };
		init.hp = hp;
		init.maxHP = 1000f;
		return init;
	}

	static T Inactive<T>() where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	/// <summary>A living unit in the battle, its strength being its melee power (melee × hp).</summary>
	InfantryModel Unit(ESide side, float x, float z, float hp, float priority = 10f)
	{
		// No constructor runs, so every array, list and data object the AI reads is created here
		// by hand.
		var unit = (InfantryModel)RuntimeHelpers.GetUninitializedObject(typeof(InfantryModel));
		unit.flags = new bool[(int)EUnitState.MaxSize];
		typeof(UnitModel).GetField("damagePerAttackSide").SetValue(unit, new float[6, 5]);
		// Near fills this array, which holds at most 256 entries.
		typeof(UnitModel).GetField("neighbors").SetValue(unit, new Neighbor[256]);
		unit.currentFrameData = new UnitModel.FrameData();
		unit.skillData = new SkillData();
		unit.actualData = new BaseUnitData();
		unit.weapon = ScriptableObject.CreateInstance<WeaponTemplate>();
		unit.weapon.baseReload = 1f;
		unit.actions = new List<GOAP.Action.IAction>();
		unit.abilProps = new SpecialAbilitiesProperties();
		unit.side = side;
		unit.entity = Inactive<Entity>();
		// properties and entProps are one object, so a later change to entity.properties.side
		// shows through both.
		unit.entity.properties = unit.entProps = new EntityProperties { side = side };
		unit.hp = hp;
		Set(unit, "maxHP", 1000f);
		unit.melee = 1f;
		unit.morale = 1f;
		// x and z give the map position on the ground plane (y is 0), and the unit faces +z.
		unit.position = unit.massCenter = unit.initialPos = new Vector3(x, 0f, z);
		unit.dir = new Vector3(0f, 0f, 1f);
		unit.rect = new RotatedRect();
		var center = new Vector2(x, z);
		var size = new Vector2(40f, 20f);
		// Corners of a 40 by 20 rectangle centered on (x, z); for a unit at (0, 300) they are (20,
		// 310), (20, 290), (-20, 290) and (-20, 310).
		unit.rect.Update(new[] { new Vector2(x + 20f, z + 10f), new Vector2(x + 20f, z - 10f), new Vector2(x - 20f, z - 10f), new Vector2(x - 20f, z + 10f) }, ref center, ref size);
		// priority is private on UnitModel, so it is reached through that type rather than through
		// the runtime type that Set would use.
		typeof(UnitModel).GetField("priority", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(unit, priority);
		// ids start at 1 and indices at 0: the first unit gets id 1 and index 0.
		unit.id = (uint)manager.unitsCount + 1;
		unit.index = manager.unitsCount;
		unit.inBounds = true;
		unit.flags[(int)EUnitState.VisibleToEnemy] = true;
		manager.units[manager.unitsCount++] = unit;
		manager.aliveAndDeads[manager.aliveAndDeadsCount++] = unit;
		CommanderManager.instance.AddUnit(unit);
		return unit;
	}

	ObjectivePoint Point(ESide side, float z)
	{
		var point = new GameObject("Hill").AddComponent<ObjectivePoint>();
		// startSide is the side holding the point at start; the point stands on the z axis.
		Set(point, "startSide", side);
		point.transform.position = new Vector3(0f, 0f, z);
		point.priority = 10f;
		// Init runs after side, position and priority are set; the point is then registered with
		// both managers.
		point.Init(EPointType.Mission);
		ObjectivesManager.instance.AddObjectivePoint(point);
		CommanderManager.instance.AddObjective(point);
		return point;
	}

	/// <summary>One AI update of a battle set up by <paramref name="setUp"/>: what the AI ally was sent to do, and the order given for it.</summary>
	(EGoalResolutionType, GOAP.Action.IAction) Decision(System.Action setUp)
	{
		// Battle runs again on every call, so scenarios in one test share no units, points or
		// goals; the ally is always a South unit of 1000 hp at the origin.
		Battle();
		var ally = Unit(ESide.South, 0f, 0f, 1000f);
		setUp();
		CommanderManager.instance.Update(0.1f);
		Goal goal = ally.aiData.assignedGoal;
		// Assert.Single fails unless the goal holds exactly one action; no goal gives (None,
		// null).
		return goal == null ? (EGoalResolutionType.None, null) : (goal.goalResolutionType, Assert.Single(goal.actions));
	}

	[Fact]
	public void TheCommanderCapturesEnemyPointsEmptyOrHeldDefendsItsOwnAndAttacksAStrongerEnemyOnlyIfItIsArtillery()
	{
		var (type, order) = Decision(() => Point(ESide.North, 300f));
		// An enemy point 300 ahead with nobody at it gives an empty capture.
		Assert.Equal(EGoalResolutionType.EmptyCapture, type);
		Assert.IsType<GOAP.AI.Action.Capture>(order);

		(type, order) = Decision(() => { Point(ESide.North, 300f); Unit(ESide.North, 50f, 300f, 200f, priority: 0f); });
		// With a North unit of 200 hp at the point (1000 against 200), it is still captured, as an
		// armed capture.
		Assert.Equal(EGoalResolutionType.ArmedCapture, type);
		Assert.IsType<GOAP.AI.Action.Capture>(order);

		(type, order) = Decision(() => { Point(ESide.South, 300f); Unit(ESide.North, 50f, 300f, 1500f, priority: 0f); });
		// With the point South's own and a North unit of 1500 hp, stronger than the ally, at it,
		// the ally defends.
		Assert.Equal(EGoalResolutionType.Defend, type);
		Assert.IsType<GOAP.AI.Action.Defend>(order);

		// A lone enemy of 3000 hp draws no goal, but the same enemy as artillery draws a Kill
		// goal.
		Assert.Equal(EGoalResolutionType.None, Decision(() => Unit(ESide.North, 0f, 300f, 3000f)).Item1);
		Assert.Equal(EGoalResolutionType.Kill, Decision(() => Unit(ESide.North, 0f, 300f, 3000f).kind = EUnitKind.Artillery).Item1);
	}

	static void Near(UnitModel unit, UnitModel other, ERange area)
	{
		// Adds an entry to unit's list only, so each direction of a pair needs its own call.
		unit.neighbors[unit.neighborsCount++] = new Neighbor { unit = other, inRangeArea = area, isEnemy = unit.side != other.side };
	}

	[Fact]
	public void AnAttackThatTurnsAgainstTheAlliesFallsBackUntilTheyAreStrongerAgain()
	{
		Battle();
		var ally = Unit(ESide.South, 0f, 0f, 1000f);
		var enemy = Unit(ESide.North, 0f, 300f, 200f);
		enemy.aiRange = 100f;
		Near(ally, enemy, ERange.InThreatArea);
		Near(enemy, ally, ERange.InAIResponseArea);
		CommanderManager.instance.Update(0.1f);
		Goal goal = ally.aiData.assignedGoal;

		// At 50 hp against the enemy's 200, the same goal object turns to Fallback with one
		// Fallback action.
		ally.hp = 50f;
		CommanderManager.instance.Update(0.1f);
		Assert.Equal(EGoalResolutionType.Fallback, goal.goalResolutionType);
		Assert.IsType<GOAP.AI.Action.Fallback>(Assert.Single(goal.actions));

		// Back at 1000 hp, the commander update and then the planner update finish the goal and
		// free the ally.
		ally.hp = 1000f;
		CommanderManager.instance.Update(0.1f);
		CommanderPlanner.instance.Update(0.1f);
		Assert.Equal(EGoalState.Done, goal.state);
		Assert.Null(ally.aiData.assignedGoal);
	}

	[Fact]
	public void GoalPreconditionsSendTheAlliesToTheRallyPointUntilTheyStandWhereTheOrderNeedsThem()
	{
		Battle();
		Commander commander = CommanderManager.instance.DefaultAI;
		// near stands 50 short of the point at z 300, far 350 short.
		var capture = new Goal(commander, Point(ESide.North, 300f));
		var near = Unit(ESide.South, 0f, 250f, 1000f);
		var far = Unit(ESide.South, 0f, -50f, 1000f);
		capture.AddAlly(near);
		capture.AddAlly(far);
		var inArea = GOAP.AI.Precondition.InGoalArea.Create(capture);
		Assert.IsType<GOAP.AI.Action.MoveToRallyPoint>(inArea.NextAction);
		far.position = new Vector3(0f, 0f, 50f);
		Assert.Null(inArea.NextAction);
		near.position = new Vector3(0f, 0f, 50f);
		Assert.IsType<GOAP.AI.Action.MoveToRallyPoint>(inArea.NextAction);

		var noEnemies = GOAP.AI.Precondition.InGoalAreaNoEnemies.Create(capture);
		Assert.IsType<GOAP.AI.Action.MoveToRallyPoint>(noEnemies.NextAction);
		far.position = new Vector3(0f, 0f, -50f);
		Assert.IsType<GOAP.AI.Action.MoveToGoal>(noEnemies.NextAction);
		far.position = new Vector3(0f, 0f, 50f);
		// Same placement as the check before MoveToGoal, both allies at z 50, yet now null: the
		// answer depends on earlier calls, not only on positions.
		Assert.Null(noEnemies.NextAction);

		var enemy = Unit(ESide.North, 0f, 300f, 200f);
		var kill = new Goal(commander, enemy);
		kill.AddAlly(near);
		Near(near, enemy, ERange.InAttackResponseArea);
		var inReach = GOAP.AI.Precondition.GoalInAttackArea.Create(kill);
		Assert.IsType<GOAP.AI.Action.MoveToRallyPoint>(inReach.NextAction);
		// Called again with nothing changed, it now returns null.
		Assert.Null(inReach.NextAction);
		near.neighborsCount = 0;
		// Clearing near's neighbors brings the rally point back; once the enemy sees near in its
		// AI response area, NextAction is null again.
		Assert.IsType<GOAP.AI.Action.MoveToRallyPoint>(inReach.NextAction);
		Near(enemy, near, ERange.InAIResponseArea);
		Assert.Null(inReach.NextAction);
	}

	[Fact]
	public void OnTheWayToTheRallyPointAnOutnumberedUnitFallsBackUnlessItIsArtillery()
	{
		Battle();
		var capture = new Goal(CommanderManager.instance.DefaultAI, Point(ESide.North, 300f));
		// Two South units of 100 hp near the point, one of them artillery, with a strong ally far
		// behind and North's 3000 hp unit at the point.
		var line = Unit(ESide.South, 0f, 250f, 100f);
		var guns = Unit(ESide.South, 20f, 250f, 100f);
		guns.kind = EUnitKind.Artillery;
		capture.AddAlly(line);
		capture.AddAlly(guns);
		capture.AddAlly(Unit(ESide.South, 0f, -50f, 1000f));
		Unit(ESide.North, 0f, 300f, 3000f);

		// Running the action InGoalArea returns marks the plain unit Fallback and leaves the
		// artillery alone.
		GOAP.AI.Precondition.InGoalArea.Create(capture).NextAction.Run(0.1f);
		Assert.True(line.State(EUnitState.Fallback));
		Assert.False(guns.State(EUnitState.Fallback));
	}

	[Fact]
	public void EveryThirtySecondsTheAiTakesTheSettingsOfTheFirstAiGoalWhoseObjectivesHold()
	{
		Battle();
		var mission = new GameObject("Mission").AddComponent<MissionDefinition>();
		// Win and loss goals with no objectives; the two AI goals below are checked in order.
		mission.win = mission.loss = new MissionDefinition.Goal { orObjectives = new MissionGoal.Base[0], andObjectives = new MissionGoal.Base[0], notObjectives = new MissionGoal.Base[0] };
		var hill = Point(ESide.North, 300f);
		AISettings bold = ScriptableObject.CreateInstance<AISettings>(), careful = ScriptableObject.CreateInstance<AISettings>();
		var none = new AIObjective.BaseObjective[0];
		// bold holds when its HPRatio (at least 2) or KillRatio (at least 4) objective holds;
		// careful needs a loss ratio of at most 0.5 and the Hill point not captured.
		mission.aiObjectives = new[]
		{
			new MissionDefinition.AIGoal { aiSettings = bold, orObjectives = new AIObjective.BaseObjective[] { Component<AIObjective.HPRatio>(("ratio", 2f), ("condition", ECondition.MoreOrEquals)), Component<AIObjective.KillRatio>(("ratio", 4f), ("condition", ECondition.MoreOrEquals)) }, andObjectives = none, notObjectives = none },
			new MissionDefinition.AIGoal { aiSettings = careful, orObjectives = none, andObjectives = new[] { Component<AIObjective.LossRatio>(("ratio", 0.5f), ("condition", ECondition.LessOrEquals)) }, notObjectives = new[] { Component<AIObjective.CaptureObjectivePoint>(("objectivePointName", "Hill")) } },
		};
		var ai = Unit(ESide.South, 0f, 0f, 900f);
		Unit(ESide.North, 0f, 500f, 400f);
		Commander commander = CommanderManager.instance.DefaultAI;
		void Seconds(int count)
		{
			// One FrameLoop step per second; with gameTimeRatio 1 that is one second of game time.
			while (count-- > 0)
			{
				FrameLoop.Step(1f);
			}
		}

		mission.Activate();
		Assert.Same(bold, commander.Settings);
		ai.hp = 300f;
		// After dropping to 300 hp the settings stay bold through 29 seconds and change to careful
		// at the thirtieth.
		Seconds(29);
		Assert.Same(bold, commander.Settings);
		Seconds(1);
		Assert.Same(careful, commander.Settings);

		// With Hill held by South, careful's not-objective holds, no AI goal applies and the
		// default settings from Battle return.
		Set(hill, "data", new ObjectiveData(hill) { side = ESide.South });
		Seconds(30);
		Assert.Same(settings, commander.Settings);

		// A South unit of 0 hp whose entity now belongs to North, with max hp 3000; thirty seconds
		// later bold holds again.
		var taken = Unit(ESide.South, 0f, 100f, 0f);
		taken.entity.properties.side = ESide.North;
		Set(taken, "maxHP", 3000f);
		Seconds(30);
		Assert.Same(bold, commander.Settings);
	}

	[Fact]
	public void BattleGoalsCountUnitsSpawnedInBattleThatLeftTheFieldOnceAndCapturedUnitsAsLost()
	{
		Battle();
		Unit(ESide.North, 0f, 0f, 600f);
		var ai = Unit(ESide.South, 0f, 500f, 500f);
		var roster = new BattleController.Data();
		// Roster: a spawned unit, a spawned unit captured with 0 hp, the live AI unit as spawned
		// with 300 hp at start, and one unit not spawned in battle.
		roster.units.Add(new BattleUnit(InitData(100, ESide.South, ESide.South, 100f)) { isSpawnedInBattle = true });
		roster.units.Add(new BattleUnit(InitData(101, ESide.South, ESide.North, 0f)) { isSpawnedInBattle = true });
		roster.units.Add(new BattleUnit(InitData(ai.id, ESide.South, ESide.South, 300f)) { isSpawnedInBattle = true });
		roster.units.Add(new BattleUnit(InitData(102, ESide.South, ESide.South, 200f)));
		BattleController.Init(roster);
		var equals = ("condition", (object)ECondition.Equals);

		// Each goal is given its rate or ratio and the Equals condition; State tells whether it
		// holds for this roster and the live units.
		Assert.True(Component<BattleGoal.EnemyLossRatio>(("requiredLossRate", 0.3f), equals).State);
		Assert.True(Component<BattleGoal.LossRatio>(("requiredLossRate", 0.3f), equals).State);
		Assert.True(Component<BattleGoal.KillRatio>(("requiredKillRate", 1f), equals).State);
		Assert.True(Component<BattleGoal.HPRatio>(("ratio", 1.2f), equals).State);
	}
}
