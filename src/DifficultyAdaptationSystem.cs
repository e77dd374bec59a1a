/*
 * Scales the AI army of a battle to the player's force and the chosen difficulty. Awake sums
 * cross-battle rewards and, outside historical battles, takes difficulty multipliers and rolls
 * seeded random offsets. Calculate must run next: it tallies brigade HP and HP-weighted attributes
 * for both sides and turns them into per-HP averages. In campaign battles it also lowers
 * aiArmyBonus. GetAISize, GetWeapon and GetAIAttributes then read that shared state for each AI
 * unit to set its size, swap its weapon and scale its attributes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class DifficultyAdaptationSystem : MonoBehaviour {

	
	/// <summary>
	/// Per-side tally: the total fields sum brigade HP per kind and the count fields count
	/// brigades; the UnitLevel members hold HP-weighted attribute sums that CalculateAverage later
	/// divides into per-HP averages.
	/// </summary>
	[Serializable]
	public class DifficultyCharacteristics
	{
		public int totalInfantry = 0;
		public int countInfatry = 0;
		public int totalArtillery = 0;
		public int countArtillery = 0;
		public int totalCavalry = 0;
		public int countCavalry = 0;
		public int totalSkirmishers = 0;
		public int countSkirmishers = 0;

		public UnitLevel infantry = new UnitLevel();
		public UnitLevel cavalry = new UnitLevel();
		public UnitLevel artillery = new UnitLevel();
		public UnitLevel skirmishers = new UnitLevel();
	}
	/// <summary>
	/// Each total starts as an HP-weighted sum and, after CalculateAverage, is overwritten in place
	/// with the per-HP average.
	/// </summary>
	[Serializable]
	public class  UnitLevel
	{
		public long totalCommand;
		public long totalStamina;
		public long totalFirearms;
		public long totalMorale;
		public long totalEfficiency;
		public long totalMelee;

		public long totalWeaponPrice;

		/// <summary>
		/// Mean of five attributes, leaving out command; e.g. stamina 60, firearms 70, efficiency
		/// 50, melee 80, morale 40 gives 60. Only an average after CalculateAverage has run.
		/// </summary>
		public float AverageAttributes() {
			return (totalStamina + totalFirearms + totalEfficiency + totalMelee + totalMorale) / 5.0f;
		}
	}

	/// <summary>
	/// Upper bound on the AI size bonus; AdaptAIArmy may lower it in campaign battles, and
	/// GetAISize divides the player's average by it.
	/// </summary>
	[SerializeField] private float aiArmyBonus = 1.0f;
	/// <summary>
	/// Cap on the weapon coefficient computed in GetWeapon.
	/// </summary>
	[SerializeField] private float aiWeaponBonus = 1.0f;
	/// <summary>
	/// When true, size uses only difficulty plus offsets, and attributes skip the experience
	/// scaling and the cross-battle attribute bonus.
	/// </summary>
	public bool applyOnlyDifficulty = false;

	public bool noRandomization = false;

	/// <summary>
	/// Set from code; when true, brigade HP is taken as is instead of being passed through
	/// AdaptSize.
	/// </summary>
	[NonSerialized]
	public bool noAdaptSizeToTime = false;

	/// <summary>
	/// Stays 1 in historical battles, where only the attribute multiplier comes from the settings.
	/// </summary>
	private float sizeDifficulty = 1;
	private float attributeDifficulty = 1;

	/// <summary>
	/// Rebuilt from scratch on every CalculateSideStrength call.
	/// </summary>
	private List<BrigadeTemplate> brigades;

	public DifficultyCharacteristics aiSide;
	public DifficultyCharacteristics playerSide;

	/// <summary>
	/// Offsets centred on zero (roll minus 1), added to the matching difficulty multiplier; a roll
	/// of 1.1 gives +0.1.
	/// </summary>
	private float sizeRandomization;
	private float attributeRandomization;
	private float weaponRandomization;
	/// <summary>
	/// Sum of brigade capacity of the spawn areas under this object; CalculatePlayerSize adds to it
	/// on every call without resetting.
	/// </summary>
	private int playerBattleCount = 0;


	/// <summary>
	/// Sums of the rewards of every cross-battle effect whose condition held, added on top of
	/// difficulty.
	/// </summary>
	private float crossBattleSize = 0;
	private float crossBattleAttribute = 0;
	private float crossBattleWeapon = 0;
	private float crossBattleMorale = 0;

	/// <summary>
	/// Player brigade count from mission spawn points only, taken before the live player brigades
	/// are added to the tally.
	/// </summary>
	private int localPlayerUnits;

	/// <summary>
	/// Cross-battle rewards are collected in every start mode; historical battles then keep all
	/// offsets at zero and size difficulty at 1.
	/// </summary>
	private void Awake()
	{
		GameSettings.DifficultySetting ds = Config.gameSettings.GetDifficultySettings();

		CrossBattleSettings csettings = CampaignController.instance.CurrentBattle.battleSettings.crossBattleSettings;
		if (csettings != null) {
			for (int i=0,imax=csettings.effects.Length; i<imax; ++i)
				CalculateCrossBattleReference (csettings.effects [i]);
		}

		if (RuntimeVars.startMode == EStartMode.HistoricalBattle)
		{
			sizeRandomization = 0;
			weaponRandomization = 0;
			attributeRandomization = 0;
			attributeDifficulty = ds.attributes;
		}
		else
		{
			sizeDifficulty = ds.size;
			attributeDifficulty = ds.attributes;
			// The seed depends on the object name and the campaign seed, so the same battle object
			// rolls the same offsets each time; each GetRandomEffect call reseeds with this same
			// value.
			int seed = gameObject.name.GetHashCode() + CampaignController.instance.RandomSeed;
			sizeRandomization = GetRandomEffect(ds.sizeRandom, seed) - 1;
			weaponRandomization = GetRandomEffect(ds.weaponRandom, seed) - 1;
			attributeRandomization = GetRandomEffect(ds.attributeRandom, seed) - 1;
			
		}
	}

	float GetAIWeaponAverageNormalized(EUnitKind kind, float averagePrice)
	{
		Entity ent = Entity.Load((RuntimeVars.playerSide == ESide.North ? ESide.South : ESide.North).ToString() + kind.ToString());
		float min = 99999;
		float max = 0;
		foreach(var a in ent.difficultyAdaptationWeapons)
		{
			if (a.price < min) min = a.price;
			if (a.price > max) max = a.price;
		}
		return (averagePrice) / (max - min);
	}

	/// <summary>
	/// Draws an integer percent in [x*100, y*100) and rounds it down to a multiple of 5; range
	/// (0.9, 1.2) drawing 107 gives 105, returned as 1.05. With noRandomization it returns 1, so
	/// the caller's offset is 0.
	/// </summary>
	private float GetRandomEffect(Vector2 range, int seed)
	{
		if (noRandomization)
			return 1;

		System.Random rnd = new System.Random(seed);

		int m = rnd.Next((int)(range.x * 100.0f), (int)(range.y * 100.0f));
		int a = m / 5;
		return (float)(a * 5.0f) / 100.0f;
	}

	public ESide PlayerSide { get { return RuntimeVars.playerSide; } }
	/// <summary>
	/// Whichever of North and South the player is not.
	/// </summary>
	public ESide AISide { get { return RuntimeVars.playerSide == ESide.North ? ESide.South : ESide.North; } }

	
	/// <summary>
	/// Order matters: spawn-area capacity first, then the AI tally and its averages, then the
	/// player tally from spawn points, the snapshot of that count, the live player brigades and the
	/// player averages. The player's counts therefore include both spawn-point and live brigades.
	/// </summary>
	public void Calculate()
	{
		CalculatePlayerSize();

		// 1) Calculate AI side
		CalculateSideStrength(ref aiSide, AISide);
		CalculateAverage(ref aiSide);
		// 2) Calculate Player side
		CalculateSideStrength(ref playerSide, PlayerSide);
		localPlayerUnits = playerSide.countArtillery + playerSide.countCavalry + playerSide.countInfatry + playerSide.countSkirmishers;

		CalculatePlayerStrength(ref playerSide);
		CalculateAverage(ref playerSide);
		if (RuntimeVars.startMode == EStartMode.CampaignBattle)
		{
			AdaptAIArmy();
		}
	}

	/// <summary>
	/// pa is the spawn-point player count plus the smaller of area capacity and the full player
	/// count. k is the AI-to-player infantry count ratio, a the overall count ratio, 100000 with no
	/// player units. E.g. ai 12, pa 8, k 1.5 gives a 1.5 and a coefficient of (1.5 + 3) / 3.5 =
	/// 1.29, never below 1.
	/// </summary>
	void AdaptAIArmy() // 3) Calculate AI size
	{
		int pa = this.localPlayerUnits + Mathf.Min(playerBattleCount, playerSide.countArtillery + playerSide.countCavalry + playerSide.countInfatry + playerSide.countSkirmishers);
		int ai = aiSide.countArtillery + aiSide.countCavalry + aiSide.countInfatry + aiSide.countSkirmishers;

		float k = (playerSide.countInfatry <= 0 || aiSide.countInfatry <= 0 ? 1.0f : (float)aiSide.countInfatry / Mathf.Min(playerSide.countInfatry, pa));

		float a = pa <= 0 ? 100000 : (float)ai / pa;
		
		float reinforcementCoeff = Mathf.Max((a + k * 2.0f) / 3.5f, 1.0f);
		int total_player = playerSide.totalInfantry + playerSide.totalCavalry + playerSide.totalSkirmishers + playerSide.totalArtillery;
		int total_ai = aiSide.totalInfantry + aiSide.totalCavalry + aiSide.totalArtillery + aiSide.totalSkirmishers;
		// AI HP scaled by size difficulty plus cross-battle and random offsets.
		float want = (total_ai) * (sizeDifficulty + crossBattleSize + sizeRandomization);
		
		// The bonus is the requested AI size relative to the scaled AI HP, raised by the
		// coefficient, capped by the current aiArmyBonus and then by the requested size relative
		// to the player's total HP.
		float bonus = Mathf.Min(EnemyArmyController.instance.AiSize / want * reinforcementCoeff, aiArmyBonus);
		aiArmyBonus = Mathf.Min((float)EnemyArmyController.instance.AiSize / total_player, bonus);

	}

	/// <summary>
	/// Counts capacity of spawn areas under this object, inactive ones included; corps and campaign
	/// spawn points add the upper end of their range.
	/// </summary>
	void CalculatePlayerSize()
	{
		
		ManualSpawnArea[] areas = GetComponentsInChildren<ManualSpawnArea>(true);
		
		foreach(var a in areas)
		{
			playerBattleCount += a.brigadesCount;
		}

		CorpsSpawnArea[] corpsAreas = GetComponentsInChildren<CorpsSpawnArea>(true);

		foreach(var a in corpsAreas)
		{
			playerBattleCount += (int)a.range.y;
		}
		CampaignArmySpawnPoint[] p = GetComponentsInChildren<CampaignArmySpawnPoint>(true);
		foreach(var a in p)
		{
			playerBattleCount += (int)a.range.y;
		}
	}

	/// <summary>
	/// Returns raw HP when noAdaptSizeToTime is set, otherwise HP adapted by unit kind.
	/// </summary>
	public float AdaptHistoricalSize(UnitTemplate data)
	{
		if (noAdaptSizeToTime)
			return data.HP;

		float hp = AdaptSize(data.HP, data.entity.properties.kind);

		return hp;
	}

	/// <summary>
	/// Looks up the referenced battle and adds the reward only when the effect's condition holds
	/// for it; the log line is written either way.
	/// </summary>
	void CalculateCrossBattleReference(Campaign.CrossBattleEffect effect)
	{
		if (CampaignController.instance == null || effect == null)
			return;

		Campaign.Battle battle = CampaignController.instance.GetBattle(effect.otherBattle);
		if (effect.condition.CalcState(battle))
		{
			crossBattleSize += effect.reward.size;
			crossBattleAttribute += effect.reward.attributes;
			crossBattleMorale += effect.reward.morale;
			crossBattleWeapon += effect.reward.weapons;
		}

		Debug.Log("<color=red>BONUS FROM:" + battle.battleSettings.levelDataName + " size:" + effect.reward.size
			+ " attribute:" + effect.reward.attributes
			+ " crossBattleMorale:" + effect.reward.morale
			+ " weapon:" + effect.reward.weapons + "</color>");
		
	}

	/// <summary>
	/// Without campaign settings HP is returned unchanged. The per-kind curve at the shop timeline
	/// value gives extra HP, and the sum is divided by a second curve read at extra/hp; e.g. hp
	/// 1000, extra 200 and a curve value of 1.1 at 0.2 give 1090.9. Other kinds use extra = hp, so
	/// the second curve is read at 1.
	/// </summary>
	private float AdaptSize(float hp, EUnitKind kind)
	{
		if (CampaignController.instance == null || CampaignController.instance.CampSettings == null)
			return hp;

		float additional = 0;
		switch(kind)
		{
		case EUnitKind.Skirmish: additional = Config.gameSettings.sizeAdaptation.skirmishers.Evaluate(CampaignController.instance.CampSettings.shopSettings.TimeLineValue); break;
		case EUnitKind.Cavalry:  additional = Config.gameSettings.sizeAdaptation.cavalry.Evaluate(CampaignController.instance.CampSettings.shopSettings.TimeLineValue); break;
		case EUnitKind.Infantry: additional = Config.gameSettings.sizeAdaptation.infantry.Evaluate(CampaignController.instance.CampSettings.shopSettings.TimeLineValue); break;
		case EUnitKind.Artillery:additional = Config.gameSettings.sizeAdaptation.artillery.Evaluate(CampaignController.instance.CampSettings.shopSettings.TimeLineValue); break;
		default: additional = hp; break;
		}
		float coef = Config.gameSettings.timelineSizeAdaptation.Evaluate(additional / hp);
		float ret = ((hp + additional) / coef);
		return ret;
	}

	/// <summary>
	/// Compares average HP per brigade of the unit's kind on both sides, together with count
	/// ratios, to shrink or grow the AI unit's HP, then applies difficulty and caps the result at
	/// the entity's adaptationMax.
	/// </summary>
	public float GetAISize(UnitTemplate data, float hp)
	{
		if (applyOnlyDifficulty)
			return hp * (sizeDifficulty + crossBattleSize + sizeRandomization);
		
		float reinforcementCoeff = 1.0f;
		float playerAverege = 0;
		float aiAverage = 0;
		int c_ai = 0;
		int c_pl = 0;
		float ratio = 1.0f;

		int pa = localPlayerUnits + Mathf.Min(playerBattleCount, playerSide.countArtillery + playerSide.countCavalry + playerSide.countInfatry + playerSide.countSkirmishers);
		switch(data.entity.properties.kind)
		{
		case EUnitKind.Skirmish:
			// Average brigade HP by integer division; zero when the side has no brigade of this
			// kind.
			playerAverege = playerSide.countSkirmishers <= 0 ? 0 : playerSide.totalSkirmishers / playerSide.countSkirmishers;
			aiAverage = aiSide.countSkirmishers <= 0 ? 0 : aiSide.totalSkirmishers / aiSide.countSkirmishers;
			ratio = (playerSide.countSkirmishers <= 0 || aiSide.countSkirmishers <= 0 ? 1.0f : (float)aiSide.countSkirmishers / Mathf.Min(playerSide.countSkirmishers, pa));
			c_ai = aiSide.countSkirmishers;
			c_pl = Mathf.Min(playerSide.countSkirmishers, pa);
			break;
		case EUnitKind.Cavalry:
			playerAverege = playerSide.countCavalry <= 0 ? 0 : playerSide.totalCavalry / playerSide.countCavalry;
			aiAverage = aiSide.countCavalry <= 0 ? 0 : aiSide.totalCavalry / aiSide.countCavalry;
			ratio = (playerSide.countCavalry <= 0 || aiSide.countCavalry <= 0 ? 1.0f : (float)aiSide.countCavalry / Mathf.Min(playerSide.countCavalry, pa));
			c_ai = aiSide.countCavalry;
			c_pl = Mathf.Min(playerSide.countCavalry, pa);
			break;
		case EUnitKind.Infantry:
			playerAverege = playerSide.countInfatry <= 0 ? 0 : playerSide.totalInfantry / playerSide.countInfatry;
			aiAverage = aiSide.countInfatry <= 0 ? 0 : aiSide.totalInfantry / aiSide.countInfatry;
			ratio = (playerSide.countInfatry <= 0 || aiSide.countInfatry <= 0 ? 1.0f : (float)aiSide.countInfatry / Mathf.Min(playerSide.countInfatry, pa));
			c_ai = aiSide.countInfatry;
			c_pl = Mathf.Min(playerSide.countInfatry, pa);
			break;
		case EUnitKind.Artillery:
			playerAverege = playerSide.countArtillery <= 0 ? 0 : playerSide.totalArtillery / playerSide.countArtillery;
			aiAverage = aiSide.countArtillery <= 0 ? 0 : aiSide.totalArtillery / aiSide.countArtillery;
			ratio = (playerSide.countArtillery <= 0 || aiSide.countArtillery <= 0 ? 1.0f : (float)aiSide.countArtillery / Mathf.Min(playerSide.countArtillery, pa));
			c_ai = aiSide.countArtillery;
			c_pl = Mathf.Min(playerSide.countArtillery, pa);
			break;
		}

		// k is the AI average over the player average scaled by aiArmyBonus; 0 when the player has
		// none of this kind, which leaves the coefficient at 1.
		float k = (playerAverege > 0) ? (aiAverage / (playerAverege * aiArmyBonus)) : 0;

		int ai = aiSide.countArtillery + aiSide.countCavalry + aiSide.countInfatry + aiSide.countSkirmishers;
		float other = pa <= 0 ? 100000 : (float)ai / pa;

		
		// The coefficient is at most 1, so dividing HP by it only keeps or raises size; e.g. k
		// 0.6, other 1, ratio 1 gives 0.6 and HP / 0.6, about 1.67 times, before difficulty.
		if (k > 0)
		reinforcementCoeff = Mathf.Clamp01(k * (other + ratio * 2.0f) / 3);

		// The difficulty sum is floored at 0.1, so large negative offsets cannot shrink a unit to
		// nothing.
		float sz = Mathf.Min(data.entity.createSettings.hp.adaptationMax, (hp / reinforcementCoeff) * Mathf.Max(sizeDifficulty +  sizeRandomization + crossBattleSize, 0.1f));
		return sz;
	}

	/// <summary>
	/// Outside own battles, the template weapon is swapped for the entity's adaptation weapon whose
	/// coefficient is nearest a target.
	/// </summary>
	public WeaponTemplate GetWeapon(UnitTemplate data)
	{
		if (RuntimeVars.startMode == EStartMode.OwnBattle)
			return data.Weapon;

		float bonusCoeff = 1.0f;

		// Seeded by unit name, object name and campaign seed, so each unit gets a stable
		// multiplier from 0.75 to 1.24.
		System.Random rnd = new System.Random(data.UnitName.GetHashCode() + gameObject.name.GetHashCode() + CampaignController.instance.RandomSeed);
		float MfirearmsCoeff = rnd.Next(75, 125) / 100.0f;

		// All four kinds use the same formula: AI tech times the multiplier relative to the
		// template weapon's coefficient, capped by aiWeaponBonus; any other kind keeps 1.
		switch(data.entity.properties.kind)
		{
		case EUnitKind.Skirmish : 
			bonusCoeff = Mathf.Min(EnemyArmyController.instance.AiTech * MfirearmsCoeff  / data.weapon.adaptationCoeff, aiWeaponBonus);
			break;
		case EUnitKind.Cavalry :
			bonusCoeff = Mathf.Min(EnemyArmyController.instance.AiTech * MfirearmsCoeff / data.weapon.adaptationCoeff, aiWeaponBonus);
			break;
		case EUnitKind.Infantry:
			bonusCoeff = Mathf.Min(EnemyArmyController.instance.AiTech * MfirearmsCoeff / data.weapon.adaptationCoeff, aiWeaponBonus);
			break;
		case EUnitKind.Artillery :
			bonusCoeff = Mathf.Min(EnemyArmyController.instance.AiTech * MfirearmsCoeff / data.weapon.adaptationCoeff, aiWeaponBonus);
			break;
		}
		
		WeaponTemplate ret = data.weapon;
		if (applyOnlyDifficulty) {
		} else {
			// Target coefficient: the template weapon's coefficient scaled by the bonus plus
			// cross-battle and random offsets.
			float want = data.weapon.adaptationCoeff * (bonusCoeff + crossBattleWeapon + weaponRandomization);
			ret = GetWeapon(data.entity.difficultyAdaptationWeapons, want);
		}
		return ret;
	}

	/// <summary>
	/// Sorts a new array by coefficient and keeps the last weapon at or below the target; the first
	/// one above it wins only if the target lies within 40% of the gap below it. Coefficients 1.0
	/// and 2.0 with target 1.7 give d 0.3, so 2.0; target 1.5 gives 0.5, so 1.0. Needs at least one
	/// weapon; a target below every weapon returns the first, above every weapon the last.
	/// </summary>
	WeaponTemplate GetWeapon(WeaponTemplate[] weapons, float price) // returns closest weapon
	{
		weapons = weapons.OrderBy((WeaponTemplate a) => a.adaptationCoeff).ToArray();
		WeaponTemplate prev = weapons[0];
		for(int i=0; i<weapons.Length; i++)
		{
			if (weapons[i].adaptationCoeff > price)
			{
				float d = Mathf.Abs((float)(weapons[i].adaptationCoeff - price) / (float)(weapons[i].adaptationCoeff - prev.adaptationCoeff));
				if (d <= 0.4f)
					prev = weapons[i];
				break;
			}
			prev = weapons[i];
		}

		return prev;
	}

	/// <summary>
	/// Outside own battles, scales a copy of the unit's base data by difficulty, offsets and an
	/// experience factor, then applies the cross-battle morale bonus.
	/// </summary>
	public BaseUnitData GetAIAttributes(UnitTemplate data)
	{
		if (RuntimeVars.startMode == EStartMode.OwnBattle)
			return new BaseUnitData(data);
		
		float reinforcementCoeff = 1.0f;

		float aa = 0;
		switch(data.entity.properties.kind)
		{
		case EUnitKind.Skirmish:
			// AI experience relative to the side's average attribute in hundredths; experience 60
			// against an average of 50 gives 1.2, and an average of 0 or less gives 1.
			aa = aiSide.skirmishers.AverageAttributes() <= 0 ? 1 : EnemyArmyController.instance.AiExperience / (aiSide.skirmishers.AverageAttributes() / 100.0f);
			break;
		case EUnitKind.Cavalry:
			aa = (aiSide.cavalry.AverageAttributes() <= 0) ? 1 : EnemyArmyController.instance.AiExperience / (aiSide.cavalry.AverageAttributes() / 100.0f);
			break;
		case EUnitKind.Infantry:
			aa = (aiSide.infantry.AverageAttributes() <= 0) ? 1 : EnemyArmyController.instance.AiExperience / (aiSide.infantry.AverageAttributes() / 100.0f);
			break;
		case EUnitKind.Artillery:
			aa = (aiSide.artillery.AverageAttributes() <= 0) ? 1 : EnemyArmyController.instance.AiExperience / (aiSide.artillery.AverageAttributes() / 100.0f);
			break;
		}
		if (applyOnlyDifficulty == false && aa > 0)
			reinforcementCoeff = aa;

		BaseUnitData ret = new BaseUnitData(data);
		// E.g. difficulty 1, random 0.05 and cross-battle 0.1 give 1.15, times an experience
		// factor of 1.2 gives 1.38; with applyOnlyDifficulty the cross-battle term is left out.
		float want = (attributeDifficulty + (!applyOnlyDifficulty ? (attributeRandomization + crossBattleAttribute) : attributeRandomization));
		ret *= want * reinforcementCoeff;

		// Morale gets its own cross-battle factor on top, applied even with applyOnlyDifficulty.
		if (crossBattleMorale != 0)
			ret.morale *= 1.0f + crossBattleMorale;
		return ret;
	}

	/// <summary>
	/// Gathers this side's brigades from available spawn points in every mission, both those found
	/// under the mission and those referenced by move actions. Divisions are expanded into their
	/// brigades and Contains keeps each brigade once. Each brigade then adds its HP and HP-weighted
	/// attributes to data.
	/// </summary>
	void CalculateSideStrength(ref DifficultyCharacteristics data, ESide side)
	{
		MissionManager manager = BattleLogic.instance.missionManager;
		var missions = manager.missions;

		List<UnitSpawnPoint> spawnPoints = new List<UnitSpawnPoint>(100);
		List<UnitActionMove> moves = new List<UnitActionMove>(100);
		brigades = new List<BrigadeTemplate>(200);
		for(int i=0; i<missions.Length; i++)
		{
			var mission = missions[i];
			mission.GetComponentsInChildren<UnitSpawnPoint>(spawnPoints);
			mission.GetComponentsInChildren<UnitActionMove>(moves);

			for(int ii=spawnPoints.Count - 1; ii>=0; ii--)
			{
				var sp = spawnPoints[ii];
				if (sp.Available == false)
					continue;
				UnitTemplate t = sp.unit;
				
				if (t.entity.properties.side != side)
					continue;

				if (t is BrigadeTemplate)
				{
					var b = (BrigadeTemplate)t;
					if (brigades.Contains(b) == false)
					   brigades.Add(b);
				}
				else if (t is DivisionTemplate)
				{
					var b = (DivisionTemplate)t;
					for(int bi=b.brigades.Length - 1; bi>=0; bi--)
					{
						var br = b.brigades[bi];
						if (brigades.Contains(br) == false)
							brigades.Add(br);
					}
				}
			}

			for(int ii=moves.Count - 1; ii>=0; ii--)
			{
				var spawnPointList = moves[ii].spawnPoints;
				for(int j=spawnPointList.Length - 1; j>=0; j--)
				{
					var sp = spawnPointList[j];
					if (sp.Available == false)
						continue;
					UnitTemplate t = sp.unit;
					
					if (t.entity.properties.side != side)
						continue;
					
					if (t is BrigadeTemplate)
					{
						var b = (BrigadeTemplate)t;
						if (brigades.Contains(b) == false)
							brigades.Add(b);
					}
					else if (t is DivisionTemplate)
					{
						var b = (DivisionTemplate)t;
						for(int bi=b.brigades.Length - 1; bi>=0; bi--)
						{
							var br = b.brigades[bi];
							if (brigades.Contains(br) == false)
								brigades.Add(br);
						}
					}
				}
			}
		}
		
		
		foreach(var br in brigades)
		{
			// Attributes are cast to int before weighting, so 55.7 morale on 800 HP adds 55 * 800.
			int hp = this.noAdaptSizeToTime ? br.IntHP : (int)AdaptSize(br.hp, br.Kind);
			switch(br.Kind)
			{
			case EUnitKind.Infantry:
				data.totalInfantry += hp;
				data.countInfatry ++;
				data.infantry.totalEfficiency += (int)br.Efficiency * hp;
				data.infantry.totalMelee += (int)br.Melee * hp;
				data.infantry.totalMorale += (int)br.Morale * hp;
				data.infantry.totalStamina += (int)br.Stamina * hp;
				data.infantry.totalFirearms += (int)br.Firearms * hp;

				// Weapon price is weighted by HP like the attributes, giving an HP-weighted
				// average price after CalculateAverage.
				data.infantry.totalWeaponPrice += br.weapon.price * hp;
				break;
			case EUnitKind.Artillery:
				data.totalArtillery += hp;
				data.countArtillery ++;
				data.artillery.totalEfficiency += (int)br.Efficiency * hp;
				data.artillery.totalMelee += (int)br.Melee * hp;
				data.artillery.totalMorale += (int)br.Morale * hp;
				data.artillery.totalStamina += (int)br.Stamina * hp;
				data.artillery.totalFirearms += (int)br.Firearms * hp;
				
				data.artillery.totalWeaponPrice += br.weapon.price * hp;
				break;
			case EUnitKind.Cavalry:
				data.totalCavalry += hp;
				data.countCavalry ++;
				data.cavalry.totalEfficiency += (int)br.Efficiency * hp;
				data.cavalry.totalMelee += (int)br.Melee * hp;
				data.cavalry.totalMorale += (int)br.Morale * hp;
				data.cavalry.totalStamina += (int)br.Stamina * hp;
				data.cavalry.totalFirearms += (int)br.Firearms * hp;

				data.cavalry.totalWeaponPrice += br.weapon.price * hp;
				break;
			case EUnitKind.Skirmish:
				data.totalSkirmishers += hp;
				data.countSkirmishers ++;
				data.skirmishers.totalEfficiency += (int)br.Efficiency * hp;
				data.skirmishers.totalMelee += (int)br.Melee * hp;
				data.skirmishers.totalMorale += (int)br.Morale * hp;
				data.skirmishers.totalStamina += (int)br.Stamina * hp;
				data.skirmishers.totalFirearms += (int)br.Firearms * hp;

				data.skirmishers.totalWeaponPrice += br.weapon.price * hp;
				break;
			}
		}
	}

	/// <summary>
	/// Turns HP-weighted sums into per-HP averages by integer division; infantry of 1000 HP at
	/// morale 60 and 500 HP at 90 gives (60000 + 45000) / 1500 = 70. Kinds with no HP keep their
	/// zero sums. Running it twice on the same tally would divide again.
	/// </summary>
	void CalculateAverage(ref DifficultyCharacteristics data)
	{
		if (data.totalInfantry > 0)
		{
			data.infantry.totalEfficiency = data.totalInfantry > 0 ? data.infantry.totalEfficiency / data.totalInfantry : 0;
			data.infantry.totalMelee = data.totalInfantry > 0 ? data.infantry.totalMelee / data.totalInfantry : 0;
			data.infantry.totalMorale = data.totalInfantry > 0 ? data.infantry.totalMorale / data.totalInfantry : 0;
			data.infantry.totalStamina = data.totalInfantry > 0 ? data.infantry.totalStamina / data.totalInfantry : 0;
			data.infantry.totalFirearms = data.totalInfantry > 0 ? data.infantry.totalFirearms / data.totalInfantry : 0;
			data.infantry.totalWeaponPrice = data.totalInfantry > 0 ? data.infantry.totalWeaponPrice / data.totalInfantry : 0;
		}

		if (data.totalCavalry > 0)
		{
			data.cavalry.totalEfficiency = data.totalCavalry > 0 ? data.cavalry.totalEfficiency / data.totalCavalry : 0;
			data.cavalry.totalMelee = data.totalCavalry > 0 ? data.cavalry.totalMelee / data.totalCavalry : 0;
			data.cavalry.totalMorale = data.totalCavalry > 0 ? data.cavalry.totalMorale / data.totalCavalry : 0;
			data.cavalry.totalStamina = data.totalCavalry > 0 ? data.cavalry.totalStamina / data.totalCavalry : 0;
			data.cavalry.totalFirearms = data.totalCavalry > 0 ? data.cavalry.totalFirearms / data.totalCavalry : 0;
			data.cavalry.totalWeaponPrice = data.totalCavalry > 0 ? data.cavalry.totalWeaponPrice / data.totalCavalry : 0;

		}

		if (data.totalArtillery > 0)
		{
			data.artillery.totalEfficiency = data.totalArtillery > 0 ? data.artillery.totalEfficiency / data.totalArtillery : 0;
			data.artillery.totalMelee = data.totalArtillery > 0 ? data.artillery.totalMelee / data.totalArtillery : 0;
			data.artillery.totalMorale = data.totalArtillery > 0 ? data.artillery.totalMorale / data.totalArtillery : 0;
			data.artillery.totalStamina = data.totalArtillery > 0 ? data.artillery.totalStamina / data.totalArtillery : 0;
			data.artillery.totalFirearms = data.totalArtillery > 0 ? data.artillery.totalFirearms / data.totalArtillery : 0;
			data.artillery.totalWeaponPrice = data.totalArtillery > 0 ? data.artillery.totalWeaponPrice / data.totalArtillery : 0;

		}

		if (data.totalSkirmishers > 0)
		{
			data.skirmishers.totalEfficiency = data.totalSkirmishers > 0 ? data.skirmishers.totalEfficiency / data.totalSkirmishers : 0;
			data.skirmishers.totalMelee = data.totalSkirmishers > 0 ? data.skirmishers.totalMelee / data.totalSkirmishers : 0;
			data.skirmishers.totalMorale = data.totalSkirmishers > 0 ? data.skirmishers.totalMorale / data.totalSkirmishers : 0;
			data.skirmishers.totalStamina = data.totalSkirmishers > 0 ? data.skirmishers.totalStamina / data.totalSkirmishers : 0;
			data.skirmishers.totalFirearms = data.totalSkirmishers > 0 ? data.skirmishers.totalFirearms / data.totalSkirmishers : 0;
			data.skirmishers.totalWeaponPrice = data.totalSkirmishers > 0 ? data.skirmishers.totalWeaponPrice / data.totalSkirmishers : 0;
		}
	}

	/// <summary>
	/// Adds the player's live brigades to the tally, using their current attributes and HP without
	/// AdaptSize.
	/// </summary>
	void CalculatePlayerStrength(ref DifficultyCharacteristics data)
	{
		List<BrigadeModelInitData> brigadeList = PlayerController.instance.GetBrigades();
		foreach(var br in brigadeList)
		{
			switch(br.Kind)
			{
			case EUnitKind.Skirmish:
				data.totalSkirmishers += br.IntHP;
				data.countSkirmishers ++;
				data.skirmishers.totalEfficiency += (int)br.ActualData.efficiency * br.IntHP;
				data.skirmishers.totalMelee += (int)br.ActualData.melee * br.IntHP;
				data.skirmishers.totalMorale += (int)br.ActualData.morale * br.IntHP;
				data.skirmishers.totalStamina += (int)br.ActualData.stamina * br.IntHP;
				data.skirmishers.totalFirearms += (int)br.ActualData.firearms * br.IntHP;

				data.skirmishers.totalWeaponPrice += br.weaponTemplate.price * br.IntHP;
				break;
			case EUnitKind.Infantry:
				data.totalInfantry += br.IntHP;
				data.countInfatry ++;
				data.infantry.totalEfficiency += (int)br.ActualData.efficiency * br.IntHP;
				data.infantry.totalMelee += (int)br.ActualData.melee * br.IntHP;
				data.infantry.totalMorale += (int)br.ActualData.morale * br.IntHP;
				data.infantry.totalStamina += (int)br.ActualData.stamina * br.IntHP;
				data.infantry.totalFirearms += (int)br.ActualData.firearms * br.IntHP;

				data.infantry.totalWeaponPrice += br.weaponTemplate.price * br.IntHP;
				break;
			case EUnitKind.Artillery:
				data.totalArtillery += br.IntHP;
				data.countArtillery ++;
				data.artillery.totalEfficiency += (int)br.ActualData.efficiency * br.IntHP;
				data.artillery.totalMelee += (int)br.ActualData.melee * br.IntHP;
				data.artillery.totalMorale += (int)br.ActualData.morale * br.IntHP;
				data.artillery.totalStamina += (int)br.ActualData.stamina * br.IntHP;
				data.artillery.totalFirearms += (int)br.ActualData.firearms * br.IntHP;

				data.artillery.totalWeaponPrice += br.weaponTemplate.price * br.IntHP;
				break;
			case EUnitKind.Cavalry:
				data.totalCavalry += br.IntHP;
				data.countCavalry ++;
				data.cavalry.totalEfficiency += (int)br.ActualData.efficiency * br.IntHP;
				data.cavalry.totalMelee += (int)br.ActualData.melee * br.IntHP;
				data.cavalry.totalMorale += (int)br.ActualData.morale * br.IntHP;
				data.cavalry.totalStamina += (int)br.ActualData.stamina * br.IntHP;
				data.cavalry.totalFirearms += (int)br.ActualData.firearms * br.IntHP;

				data.cavalry.totalWeaponPrice += br.weaponTemplate.price * br.IntHP;
				break;
			}
		}
	}
}
