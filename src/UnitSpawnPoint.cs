/*
 * Spawn point that creates the template's historical units on the spot in the default formation
 * and sends its regular units off as a reinforcement. Each historical unit can be limbered and
 * fortified; SomeAction then records its starting position and placeholder settings and, when the
 * priority is positive, has the planner hold it there.
 */
using System.Collections.Generic;
using GOAP;
using static GOAP.Modifier.Regiment;
using I2.Loc;
using UnityEngine;

public class UnitSpawnPoint : SpawnPoint
{
	[SerializeField]
	private bool enableLimbering;
	
	[SerializeField]
	private float keepPosPriority;
	
	[SerializeField]
	private float radius = 500;
	
	[SerializeField]
	private Fortification fortification;

	public bool enablePlaceholderPriority = true;

	public static void DestroySourceGameObjects()
	{
		var areas = BattleLogic.instance.missionManager.CurrentMission.GetComponentsInChildren<UnitSpawnPoint>();
		for (int i = areas.Length - 1; i >= 0; i--)
		{
			Destroy(areas[i].gameObject);
		}
	}

	public void SomeAction(UnitModel model)
	{
		// A unit that already has a fortification is left as it is.
		if (model.Fortification != null)
		{
			return;
		}
		// Initial position, facing and radius are written even when the priority turns out zero,
		// and even for generals and supply units, which only miss the planner hold.
		model.keepPosPriority = enablePlaceholderPriority ? keepPosPriority : 0;
		model.initialPos = model.Position;
		model.initialDir = transform.forward.NormalizedDirection();
		model.placeholderRadius = radius;
		if (model.keepPosPriority <= 0)
		{
			return;
		}
		if (model.kind == EUnitKind.General || model.kind == EUnitKind.Supply)
		{
			Debug.LogWarning("Placeholder priority is not supported for Supply or General: " + model);
			return;
		}
		Planner.instance.HoldPlaceholderIdle(model);
	}

	public string Fortification
	{
		get
		{
			// Returns an empty string when no fortification is assigned, otherwise its GameObject
			// name.
			return fortification != null ? fortification.gameObject.name : string.Empty;
		}
	}
	
	public void CreateHistoricalUnit()
	{
		List<UnitModelInitData> regularUnitsInit = new List<UnitModelInitData>();
		List<UnitModelInitData> historicalUnitsInit = new List<UnitModelInitData>();
		unit.AddUnits(regularUnitsInit, historicalUnitsInit);
		int historicalUnitsCount = historicalUnitsInit.Count;
		List<UnitModel> historical = new List<UnitModel>(historicalUnitsCount);
		for (int i = 0; i < historicalUnitsCount; i++)
		{
			UnitModelInitData initData = historicalUnitsInit[i];
			initData.position = transform.position;
			initData.rotation = transform.eulerAngles.y;
			historical.Add(MonoBehaviourSingleton<UnitManager>.instance.CreateUnit(initData));
		}
		// The formation is anchored at this point with Y set to zero and a yaw-only rotation;
		// InitUnitPosition places each unit on the terrain.
		Formation.Default.Init(historical,
		                       Matrix4x4.TRS(transform.position.SnapYToZero(), Quaternion.Euler(0, transform.eulerAngles.y, 0), Vector3.one),
		                       NavMeshArea.UnitAreaMask, InitUnitPosition);
		
		for (int i = 0; i < historicalUnitsCount; i++)
		{
			UnitModel item = historical[i];
			if (enableLimbering)
			{
				ArtilleryModel model = item as ArtilleryModel;
				if (model != null)
				{
					model.StartInstantLimbering();
				}
			}
			// SomeAction runs last, so its fortification check sees whatever fortification the
			// unit holds by then.
			if (item.abilProps.fortify && fortification != null)
			{
				item.TakeFortification(fortification);
			}
			SomeAction(item);
		}
		//Спавним обычных юнитов
		if (regularUnitsInit.Count > 0)
		{
			// Regular units are collected in reverse order, each adding its contained ids to a
			// formation placed at this point's position and yaw.
			List<Reinforcement.PrefabUnit> units = new List<Reinforcement.PrefabUnit>(regularUnitsInit.Count);
			Reinforcement.Formation formation = new Reinforcement.Formation();
			formation.unitsID = new List<uint>(regularUnitsInit.Count);
			formation.position = transform.position.ConvertPos();
			formation.rotation = transform.rotation.eulerAngles.y;
			for (int i = regularUnitsInit.Count - 1; i >= 0; i--)
			{
				UnitModelInitData initData = regularUnitsInit[i];
				units.Add(new Reinforcement.PrefabUnit { initData = initData, enableLimbering = false});
				initData.AddContainsId(formation.unitsID);
			}
			ReinforcementsController.instance.CreateReinforcement(new Reinforcement.Data(units, 0, null, formation, string.Empty));
		}
	}

	private void InitUnitPosition(IUnitDataProvider unitData, Vector2 position, Vector2 direction)
	{
		// The cast holds because the formation is given only the UnitModel list built in
		// CreateHistoricalUnit.
		UnitModel unit = (UnitModel) unitData;
		Vector3 pos = position.ConvertPos();
		TerrainController.instance.AdjustHeight(ref pos);
		unit.Position = pos;
		unit.regimentModifier.InitDotPositions(EOffset.Idle);
	}
}
