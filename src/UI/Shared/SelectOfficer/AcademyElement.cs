/*
 * Academy officer row that shows a buy price based on the officer's experience. While the player's
 * gold is below that price, clicks are ignored, so the row can be neither selected nor applied.
 */
using GOAP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Shared.SelectOfficer
{
	class AcademyElement : OfficerElement
	{
		[SerializeField]
		private Text	costText;

		private int		cost;

		public override void Init(UnitOfficer officer)
		{
			base.Init(officer);
			this.cost = Config.gameSettings.officer.GetBuyPrice(officer.Experience);
			this.costText.text = this.cost.ToString();
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (PlayerController.instance.Gold < this.cost)
				return ;
			base.OnPointerClick(eventData);
		}
	}
}
