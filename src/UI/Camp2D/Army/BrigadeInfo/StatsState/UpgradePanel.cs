/*
 * Works out and shows what the pending changes to a brigade will cost in gold and recruits, by
 * comparing the edited brigade with its saved copy. UpdateCost is the one place these figures are
 * computed. It runs when the panel is enabled, and again whenever the player's gold or recruits
 * change while the panel is visible. It also tells the weapon panel whether enough weapons exist.
 * The apply button becomes clickable only when gold, recruits and weapons all suffice, and the
 * apply and cancel buttons appear only when the soldier count differs.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace UI.Camp2D.Army.BrigadeInfo.StatsState
{
	public class UpgradePanel : MonoBehaviour
	{
		[SerializeField] private Text createCostGold;
		[SerializeField] private Text createCostRecruits;
		[SerializeField] private Color normalTextColor;
		[SerializeField] private Color disabledTextColor;
		[SerializeField] private Button applyButton;
		[SerializeField] private Button cancelButton;
		[SerializeField] private Image horseIcon;
		/// <summary>
		/// Stays at -1 until UpdateCost first runs; Gold and Recruits return the last values it
		/// computed.
		/// </summary>
		private int gold = -1;

		private int recruits = -1;

		#region MonoBehavour

		private void Start()
		{
			// These subscriptions stay in place until Destroy is called, which removes the same
			// handlers.
			PlayerController.instance.OnGoldChanged += OnGoldChanged;
			PlayerController.instance.OnRecruitsChanged += OnRecruitsChanged;
		}

		private void OnEnable()
		{
			UpdateCost();
		}

		#endregion

		#region Methods

		private void OnGoldChanged(int gold)
		{
			// Changes that arrive while the panel is hidden are skipped, because OnEnable
			// recomputes the cost the next time it is shown.
			if (gameObject.activeInHierarchy) UpdateCost();
		}

		private void OnRecruitsChanged(int recruits)
		{
			if (gameObject.activeInHierarchy) UpdateCost();
		}

		public int VeteranCost
		{
			get
			{
				var root = Camp2DUIController.instance.pages.army.brigadeInfo;
				var currentBrigade = root.brigade;
				var savedBrigade = root.savedBrigade;

				// Average of the saved brigade's five clamped stats, used as the input to the
				// soldier cost curve.
				var weaponStat = (savedBrigade.currentData.EfficiencyClamped + savedBrigade.currentData.StaminaClamped +
                          savedBrigade.currentData.MoraleClamped + savedBrigade.currentData.FirearmsClamped +
                          savedBrigade.currentData.MeleeClamped) / 5f;

				var soldierCost = savedBrigade.entity.restoreSettings.soldierCost.Evaluate(weaponStat);

				// Example: a curve value of 2, 10 added HP and a training bonus of 25 give ceil(2
				// × 10 × 0.75) = 15 gold.
				return Mathf.CeilToInt(soldierCost * (currentBrigade.IntHP - savedBrigade.IntHP) * (1f - PlayerController.instance.Commander.TrainingBonus/100f));
			}
		}

		public void UpdateCost()
		{
			var root = Camp2DUIController.instance.pages.army.brigadeInfo;
			var currentBrigade = root.brigade;
			var savedBrigade = root.savedBrigade;

			gold = 0;
			recruits = 0;

			var applyEnabled = false;

			// The HP difference is the number of recruits needed; a negative difference gives a
			// negative recruit figure.
			var hpDelta = currentBrigade.IntHP - savedBrigade.IntHP;
			recruits += hpDelta;
			applyEnabled |= hpDelta != 0;

			if (root.statsState.soldiersPanel.State == SoldiersPanel.LevelState.Veteran)
				gold += VeteranCost;

			horseIcon.gameObject.SetActive(currentBrigade.kind == EUnitKind.Cavalry);

			// In a cavalry brigade each recruit also costs one horse at the campaign horse price.
			if (currentBrigade.kind == EUnitKind.Cavalry)
				gold += recruits * CampaignController.instance.CampSettings.horseCost;

			bool weaponAvailable;
			var weapon = PlayerController.instance.GetWeapon(currentBrigade.weaponTemplate);
			// A stock count of -1 is treated as an unlimited supply, so no purchase is added and
			// weapons count as available.
			if (weapon.stockCount == -1)
				weaponAvailable = true;
			else
			{
				// Weapons needed beyond the saved count; any shortfall in stock is bought, e.g.
				// stock 3 and need 5 adds 2 × BuyPrice.
				var weaponCount = currentBrigade.WeaponCount - savedBrigade.WeaponCount;
				if (weapon.stockCount < weaponCount)
				{
					var diff = weaponCount - weapon.stockCount;
					gold += weapon.BuyPrice * diff;
				}

				weaponAvailable = weapon.HasCount(weaponCount);
			}

			Camp2DUIController.instance.pages.army.brigadeInfo.statsState.weaponPanel.Available = weaponAvailable;

			createCostGold.text = gold.ToString();
			var goldEnabled = gold <= PlayerController.instance.Gold;
			createCostGold.color = goldEnabled ? normalTextColor : disabledTextColor;

			createCostRecruits.text = recruits.ToString();
			var recruitEnabled = recruits <= PlayerController.instance.Recruits;
			createCostRecruits.color = recruitEnabled ? normalTextColor : disabledTextColor;

			// Apply works only when gold, recruits and weapons are all sufficient.
			applyButton.interactable = goldEnabled && recruitEnabled && weaponAvailable ? true : false;

			applyButton.gameObject.SetActive(applyEnabled);
			cancelButton.gameObject.SetActive(applyEnabled);
		}

		public int Gold => gold;

		public int Recruits => recruits;

		public void Destroy()
		{
			PlayerController.instance.OnGoldChanged -= OnGoldChanged;
			PlayerController.instance.OnRecruitsChanged -= OnRecruitsChanged;
		}

		#endregion
	}
}
