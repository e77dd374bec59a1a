/*
 * Officer tab of the corps info panel. It opens an officer picker for the corps commander, limited
 * to the minimum corps rank. On a choice it swaps the commander's officer, charging gold when the
 * officer is not taken from the reserve, and then returns the panel to its stats state. The picker
 * and the corps info panel are cached in Awake, before OnEnable uses them.
 */
using GOAP;
using I2.Loc;
using System;
using UI.Camp2D.Army.CorpsInfo;
using UI.Shared.SelectOfficer;
using UnityEngine;
namespace UI.Camp2D.Army.CorpsInfo.OfficerState
{
	public class RootController : MonoBehaviour
	{
		private UI.Shared.SelectOfficer.RootController selectOfficer;
		private UI.Camp2D.Army.CorpsInfo.RootController corpsInfo;
		private void Awake()
		{
			this.selectOfficer = base.GetComponentInChildren<UI.Shared.SelectOfficer.RootController>();
			this.corpsInfo = base.GetComponentInParent<UI.Camp2D.Army.CorpsInfo.RootController>();
		}
		private void OnEnable()
		{
			this.selectOfficer.Init(Config.gameSettings.officer.minRank.corps, this.corpsInfo.corps.Commander.officer, new Action<UnitOfficer>(this.OnSelect));
		}
		private void OnSelect(UnitOfficer officer)
		{
			// A null officer skips the assignment, but the panel still returns to stats.
			if (officer != null)
			{
				GeneralModelInitData commander = this.corpsInfo.corps.Commander;
				if (commander.officer != null)
				{
					// The replaced officer goes back to the reserve before the new one is taken
					// out of it.
					PlayerController.instance.AddReserveOfficer(commander.officer);
				}
				commander.officer = officer;
				// An officer not found in the reserve is removed from the academy and paid for at
				// the buy price for their experience. The purchase is also sent through GAUtil.
				if (!PlayerController.instance.RemoveReserveOfficer(commander.officer.id))
				{
					PlayerController.instance.RemoveAcademyOfficer(officer.id);
					GAUtil.SendBuyOfficer(officer.Experience);
					PlayerController.instance.Gold -= Config.gameSettings.officer.GetBuyPrice(officer.Experience);
				}
				// An automatic corps name follows the commander's last name.
				if (commander.isNameAutomatic)
				{
					commander.name = commander.officer.LastName;
				}
				// The corps skills are recomputed for the new commander, and the corps list entry
				// is refreshed.
				this.corpsInfo.corps.UpdateSkillsCamp();
				MonoBehaviourSingleton<Camp2DUIController>.instance.pages.army.corpsList.UpdateSelectedElement();
			}
			this.corpsInfo.State = UI.Camp2D.Army.CorpsInfo.RootController.EState.Stats;
		}
	}
}
