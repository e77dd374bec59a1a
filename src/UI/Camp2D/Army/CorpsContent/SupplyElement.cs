using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UI.Camp2D.Army.CorpsContent
{
	/// <summary>
	/// Lets the player move gold into or out of the supply budget of the shown corps. The budget is
	/// pooled across the corps' suppliers. The total and its cap are computed in Init, changed in
	/// steps, then shared out evenly over the suppliers again. Gold moves to or from
	/// PlayerController each time.
	/// </summary>
	public class SupplyElement : MonoBehaviour
	{
		[SerializeField]
		private Text value;
		[SerializeField]
		private Image icon;
		private int currentSupplyCost;
		private int maxSupplyCost;
		private CorpsController corps;
		[SerializeField]
		private int step = 1000;
		private List<SupplyModelInitData> suppliers = new List<SupplyModelInitData>();
		private void Awake()
		{
			this.icon.sprite = Entity.Load(string.Concat(new object[]
			{
				RuntimeVars.playerSide.ToString(),
				EUnitKind.Supply
			})).sprites.normalContrl;
		}
		public void Init()
		{
			this.corps = MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsContent.Corps;
			// The suppliers list is filled by the corps, and a corps with none hides the element.
			this.corps.GetSuppliers(this.suppliers);
			if (this.suppliers.Count <= 0)
			{
				base.gameObject.SetActive(false);
				return;
			}
			// Supplier costs are summed as floats, then floored. For example, 1200.5 plus 799.8
			// gives 2000.
			float num = 0f;
			for (int i = this.suppliers.Count - 1; i >= 0; i--)
			{
				num += this.suppliers[i].currentSupplyCost;
			}
			this.currentSupplyCost = Mathf.FloorToInt(num);
			// The cap is the per-supplier maximum times the number of suppliers.
			this.maxSupplyCost = Config.gameSettings.unitSettings.supply.maxSupplyCost * this.suppliers.Count;
			this.UpdateContent();
			base.gameObject.SetActive(true);
		}
		public void IncreaseMoney()
		{
			// The step is clamped to the room left under the cap, then to the gold available.
			// Example: step 1000, current 4500, cap 5000 and gold 300 gives 1000, then 500, then
			// 300; current becomes 4800.
			int num = this.step;
			if (this.currentSupplyCost + num > this.maxSupplyCost)
			{
				num = this.maxSupplyCost - this.currentSupplyCost;
			}
			if (num > PlayerController.instance.Gold)
			{
				num = PlayerController.instance.Gold;
			}
			if (num <= 0)
			{
				return;
			}
			this.currentSupplyCost += num;
			PlayerController.instance.Gold -= num;
			this.UpdateSupply();
			this.UpdateContent();
		}
		public void DecreaseMoney()
		{
			int num = this.step;
			// At most the current total is refunded, and a zero amount changes nothing.
			if (num > this.currentSupplyCost)
			{
				num = this.currentSupplyCost;
			}
			if (num <= 0)
			{
				return;
			}
			this.currentSupplyCost -= num;
			PlayerController.instance.Gold += num;
			this.UpdateSupply();
			this.UpdateContent();
		}
		private void UpdateSupply()
		{
			int count = this.suppliers.Count;
			// Each supplier gets an equal share as both its current and its maximum cost. For
			// example, 3000 over 3 suppliers sets 1000 on each.
			float num = (float)this.currentSupplyCost / (float)count;
			for (int i = 0; i < count; i++)
			{
				SupplyModelInitData supplyModelInitData = this.suppliers[i];
				supplyModelInitData.currentSupplyCost = (supplyModelInitData.maxSupplyCost = num);
			}
		}
		private void UpdateContent()
		{
			this.value.text = this.currentSupplyCost.ToString();
		}
	}
}
