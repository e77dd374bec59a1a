/*
 * Short unit-info panel that refreshes every frame for the unit cached in OnEnable. It covers
 * soldiers, kills, casualties, reload, ammunition, morale, cover, condition, a terrain icon and a
 * morale-boost marker. Each text is rewritten only when its integer value changes; the cached int
 * fields start at -1 so the first Update writes them. Fill bars are reassigned every frame.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.General.UnitInfo.ShortInfo {
	public class RootController : MonoBehaviour {
		[SerializeField] private Text soldiersLabel;
		[SerializeField] private Text soldiersValue;
		[SerializeField] private Text killsCountText;
		[SerializeField] private Text casualtiesCountText;
		[SerializeField] private Image reloadProgress;
		[SerializeField] private Image ammunitionProgress;
		[SerializeField] private Image moraleProgress;
		[SerializeField] private Text moraleText;
		[SerializeField] private Image coverProgress;
		[SerializeField] private Text coverText;
		[SerializeField] private Image conditionProgress;
		[SerializeField] private Text conditionText;
		[SerializeField] private Image terrainImage;

		[SerializeField] private GameObject moraleBoostObject;

		/// <summary>
		/// A -1 start differs from any non-negative value, which forces the first write of each
		/// text.
		/// </summary>
		private int intSoldiers = -1;
		private int intKills = -1;
		private int intCasualties = -1;
		private int intMorale = -1; //percents
		private int intCover = -1;//percents
		private int intCondition = -1;

		private IUnitDataProvider selectedUnit;
		private ETerrain terrainID = ETerrain.MaxSize;

		/// <summary>
		/// This mirrors the marker's active state. It is read from the object in Awake so the first
		/// Update compares against the real state.
		/// </summary>
		private bool moraleBoostVisible;

		protected void Awake() {
			moraleBoostVisible = moraleBoostObject.activeSelf;
		}

		protected void OnEnable() {
			selectedUnit = MonoBehaviourSingleton<BattleUIController>.instance.pages.general.SelectedUnit;

			soldiersLabel.text = I2.Loc.StaticKey.Shared.HpLabel(selectedUnit).ToUpper();
		}

		private void Update() {
			//soldiers

			int intValue = selectedUnit.IntHP;

			if (intSoldiers != intValue) {
				intSoldiers = intValue;
				// Artillery shows HP padded to three characters, a space, then the gun count
				// padded to two. For example, HP 12 with 4 guns gives "12" + three spaces + "4".
				soldiersValue.text = selectedUnit.Kind == EUnitKind.Artillery ? intSoldiers.ToString().PadRight(3) + " " + selectedUnit.WeaponCount.ToString().PadLeft(2) : intSoldiers.ToString();
			}

			//kills
			intValue = Mathf.FloorToInt(selectedUnit.TotalInflictedDamage);

			// Kills are the total inflicted damage rounded down, so 37.8 shows as 37.
			if (intKills != intValue) {
				intKills = intValue;
				killsCountText.text = intKills.ToString();
			}

			//casualties
			intValue = Mathf.FloorToInt(selectedUnit.MaxHP - selectedUnit.HP);

			// Casualties are MaxHP minus HP, rounded down. For example, 120 - 95.5 = 24.5, which
			// shows as 24.
			if (intCasualties != intValue) {
				intCasualties = intValue;
				casualtiesCountText.text = intCasualties.ToString();
			}

			//reload
			reloadProgress.fillAmount = selectedUnit.ReloadTime/selectedUnit.ReloadDuration;

			//ammunition
			ammunitionProgress.fillAmount = selectedUnit.AmmunitionCurrentCost / selectedUnit.AmmunitionTotalCost;

			//morale
			moraleProgress.fillAmount = selectedUnit.Morale;
			// The percent is read back from the bar, whose fillAmount Unity clamps to 0..1, then
			// truncated. So 0.756 shows "75%", and values outside the range show as 0% or 100%.
			intValue = (int)(moraleProgress.fillAmount * 100.0f);
			if (intMorale != intValue) {
				intMorale = intValue;
				moraleText.text = intMorale + "%";
			}

			//cover
			coverProgress.fillAmount = selectedUnit.Cover;
			intValue = (int)(coverProgress.fillAmount * 100.0f);
			if (intCover != intValue) {
				intCover = intValue;
				coverText.text = intCover + "%";
			}

			conditionProgress.fillAmount = selectedUnit.Condition;
			intValue = (int)(conditionProgress.fillAmount * 100.0f);
			if (intCondition != intValue) {
				intCondition = intValue;
				conditionText.text = intCondition + "%";
			}

			//terrain ID
			if (selectedUnit.TerrainID != terrainID) {
				terrainID = selectedUnit.TerrainID;
				// The sprite is looked up by the terrain enum's name and loaded only when the
				// terrain changes. If no sprite exists, the image is hidden. The MaxSize start
				// value makes the first frame load for any other terrain.
				var sprite = Resources.Load<Sprite>("GUI/Textures/TerrainID/"+terrainID);
				if (sprite == null) {
					terrainImage.gameObject.SetActive(false);
				} else {
					terrainImage.sprite = sprite;
					terrainImage.gameObject.SetActive(true);
				}
			}

			// The marker should be visible exactly when a general is near. It is toggled only when
			// its current state disagrees with that.
			if (moraleBoostVisible == (selectedUnit.NearGeneral == null)) {
				moraleBoostVisible = !moraleBoostVisible;
				moraleBoostObject.SetActive(moraleBoostVisible);
			}
		}
	}
}
