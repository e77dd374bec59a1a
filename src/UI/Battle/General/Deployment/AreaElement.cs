/*
 * A deployment list entry for one manual spawn area. Init draws the area's border and fill twice,
 * once for the world view and once on the minimap layer. It then auto-spawns the corps' units into
 * the area up to its brigade slot limit and creates a HUD showing used against available slots.
 * Units added or removed later update the HUD, and selecting the entry unlocks its units and
 * highlights the border and fill. Destroy releases the HUD, the four renderer objects, the area
 * object and the entry itself.
 */
using System.Collections.Generic;
using Formation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GOAP;

namespace UI.Battle.General.Deployment {
	public class AreaElement : MonoBehaviour, IPointerClickHandler, iSelectable {
		[SerializeField]
		private GameObject selectGO;

		[SerializeField]
		private Text header;

		private ManualSpawnArea area;

		private UI.Battle.HUD.ManualSpawnArea.RootController hud;

		/// <summary>
		/// Units placed in this area. The brigade limit is checked against the sum of their slot
		/// counts, not the list length.
		/// </summary>
		private List<UnitModel> spawnedUnits;

		private TexturedLine borderLine;

		private GameObject borderRenderer;

		private TexturedLine borderFill;

		private GameObject borderFillRenderer;

		private TexturedLine borderLineMinimap;

		private GameObject borderRendererMinimap;

		private TexturedLine borderFillMinimap;

		private GameObject borderFillRendererMinimap;

		private Material mat;

		private Material fillMat;

		public void Init(ManualSpawnArea area) {
			this.area = area;
			// corpsIndex is zero-based, so the label shows 1 for the first corps.
			header.text = (area.corpsIndex + 1).ToString();

			// The list is kept across Init calls, and its capacity starts at the brigade limit.
			if (spawnedUnits == null) {
				spawnedUnits = new List<UnitModel>(area.brigadesCount);
			}

			borderLine = new TexturedLine();
			borderLineMinimap = new TexturedLine();
			borderFill = new TexturedLine();
			borderFillMinimap = new TexturedLine();
			
			// Materials are created once per element and reused on later Init calls, while color
			// and texture are reapplied every time.
			if (mat == null) {
				mat = new Material(Shader.Find("UltimateGenerals/FrontLine"));
			}
			mat.SetColor("_Diffuse", TerrainModifiersManager.instance.normalBorder);
			mat.mainTexture = (Texture2D) Resources.Load("Textures/Arrows/Deploy_border");
			borderRenderer = RenderObjectsPool.instance.RegRenderer(borderLine.mesh, mat, "SpawnAreaBorder");
			borderLine.DrawBoundsEx(area.Bounds, area.transform, true);

			borderRendererMinimap = RenderObjectsPool.instance.RegRenderer(borderLineMinimap.mesh, mat, "SpawnAreaBorderMinimap");
			// The minimap copy shares the material but sits on the minimap layer.
			borderRendererMinimap.layer = Layer.MinimapLayer;
			borderLineMinimap.DrawBoundsEx(area.Bounds, area.transform, false, 10f);

			if (fillMat == null) {
				fillMat = new Material(Shader.Find("UltimateGenerals/FrontLine"));
			}
			fillMat.SetFloat("_Alpha", TerrainModifiersManager.instance.fillTextureAlpha);
			// The fill texture depends on the player's side: South gets the south texture, and any
			// other side gets the north one.
			fillMat.mainTexture = RuntimeVars.playerSide == ESide.South
				? (Texture) TerrainModifiersManager.instance.deploySouthTexture
				: TerrainModifiersManager.instance.deployNorthTexture;
			borderFillRenderer = RenderObjectsPool.instance.RegRenderer(borderFill.mesh, fillMat, "SpawnAreaFill");
			borderFill.FillBounds(area.Bounds, area.transform, true, TerrainModifiersManager.instance.fillTextureDensity);

			borderFillRendererMinimap = RenderObjectsPool.instance.RegRenderer(borderFillMinimap.mesh, fillMat, "SpawnAreaFillMinimap");
			borderFillRendererMinimap.layer = Layer.MinimapLayer;
			borderFillMinimap.FillBounds(area.Bounds, area.transform, false, TerrainModifiersManager.instance.minimapFillTextureDensity);

			DefaultSpawn();

			hud = UI.Battle.HUD.ManualSpawnArea.RootController.Create(area);
			UpdateHUD();
		}

		private void DefaultSpawn() {
			// Spawn order is the corps' own unit first, then its direct units, then each
			// division's units sorted by kind. Spawning stops once the slot limit is reached.
			CorpsController corps = BattleLogic.instance.missionManager.playerCorps[area.corpsIndex];

			if (SpawnedUnitsCount < area.brigadesCount &&
				ManualSpawnArea.IsAvailableToSpawn(corps.id)) {
				SpawnUnit(corps.id);
			}

			// The slot check sits in the loop condition, so filling stops mid-list as soon as the
			// limit is hit. For example, with a limit of 4 and one slot per unit, the corps unit
			// plus three more fill the area.
			for (int i = 0; SpawnedUnitsCount < area.brigadesCount && i < corps.units.Count; i++) {
				uint id = corps.units[i];
				if (ManualSpawnArea.IsAvailableToSpawn(id)) {
					SpawnUnit(id);
				}
			}
			// Division units are collected first so they can be sorted by kind before spawning.
			List<UnitModelInitData> initDatas = new List<UnitModelInitData>();
			for (int i = 0; SpawnedUnitsCount < area.brigadesCount && i < corps.divisions.Count; i++) {
				List<uint> divisionUnits = corps.divisions[i].units;
				initDatas.Clear();
				for (int j = 0; SpawnedUnitsCount < area.brigadesCount && j < divisionUnits.Count; j++) {
					uint id = divisionUnits[j];
					if (ManualSpawnArea.IsAvailableToSpawn(id)) {
						initDatas.Add(BattleController.instance.GetContainsUnit(id).initData);
					}
				}
				UnitModelInitDataUtils.SortByKind(initDatas);
				for (int j = 0; SpawnedUnitsCount < area.brigadesCount && j < initDatas.Count; j++) {
					SpawnUnit(initDatas[j]);
				}
			}

			// Units returned by ManualDeployment.Apply are removed from the unit manager and from
			// this area's list.
			List<UnitModel> unitsToRemove = ManualDeployment.Apply(area, spawnedUnits);
			for (int i = unitsToRemove.Count - 1; i >= 0; i--) {
				UnitModel unit = unitsToRemove[i];
				GOAP.UnitManager.instance.RemoveUnitImmediate(unit);
				spawnedUnits.Remove(unit);
			}
		}

		private void SpawnUnit(uint id) {
			SpawnUnit(BattleController.instance.GetContainsUnit(id).initData);
		}

		private void SpawnUnit(UnitModelInitData initData) {
			// Every unit spawns at the area's position, facing the area's yaw.
			initData.position = area.transform.position;
			initData.rotation = area.transform.eulerAngles.y;
			spawnedUnits.Add(UnitManager.instance.CreateUnit(initData));
		}

		public void Destroy() {
			// Clearing the list does not remove the units from the unit manager.
			spawnedUnits.Clear();
			hud.Destroy();
			hud = null;
			Destroy(borderRenderer);
			borderRenderer = null;
			Destroy(borderRendererMinimap);
			borderRendererMinimap = null;
			Destroy(borderFillRenderer);
			borderFillRenderer = null;
			Destroy(borderFillRendererMinimap);
			borderFillRendererMinimap = null;
			Destroy(area.gameObject);
			area = null;
			Destroy(gameObject);
		}

		public void AddUnit(UnitModel unit) {
			spawnedUnits.Add(unit);
			UpdateHUD();
		}

		public void RemoveUnit(UnitModel unit) {
			spawnedUnits.Remove(unit);
			UpdateHUD();
		}

		public int SpawnedUnitsCount {
			get {
				int sum = 0;
				// This sums slots rather than units; for example, two units taking 2 and 1 slots
				// count as 3.
				for (int i = spawnedUnits.Count - 1; i >= 0; i--) {
					sum += spawnedUnits[i].SpawnSlotsCount;
                }
				return sum;
			}
		}

		private void UpdateHUD() {
			hud.UpdateContent(area.brigadesCount, SpawnedUnitsCount);
		}
		
		public bool Selected {
			get {
				return selectGO.activeSelf;
			}
			set {
				// Assigning the same value again is ignored, so locks and colors change only on a
				// real toggle.
				if (selectGO.activeSelf == value) {
					return;
				}
				selectGO.SetActive(value);
				for (int i = spawnedUnits.Count - 1; i >= 0; i--) {
					// Units of an unselected area are locked, and the army order list click
					// handlers skip locked units.
					spawnedUnits[i].Locked = !value;
				}
				mat.SetColor("_Diffuse", !value ? TerrainModifiersManager.instance.normalBorder : TerrainModifiersManager.instance.selectedBorder);
				fillMat.SetFloat("_Alpha", !value ? TerrainModifiersManager.instance.fillTextureAlpha : TerrainModifiersManager.instance.selectedFillTextureAlpha);
			}
		}

		public ManualSpawnArea Area {
			get {
				return area;
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				// The selection is assigned only when it differs, but the camera still pans on
				// every left click.
				if (BattleUIController.instance.pages.general.deployment.SelectedArea != this) {
					BattleUIController.instance.pages.general.deployment.SelectedArea = this;
				}
				CameraController.instance.FocusAnimate(area.transform.position.ConvertPos(), 0.2f);
			}
		}
	}
}
