/*
 * Officer step of the new-corps page. It opens the shared officer picker limited to the corps
 * minimum rank, with the current commander's officer preselected, and returns to the stats step
 * after a choice.
 */
using UnityEngine;

namespace UI.Camp2D.Army.CorpsNew.OfficerState
{
	public class RootController : MonoBehaviour
	{
		private Shared.SelectOfficer.RootController selectOfficer;
		private CorpsNew.RootController corpsNew;

		private void Awake()
		{
			selectOfficer = GetComponentInChildren<Shared.SelectOfficer.RootController>();
			corpsNew = GetComponentInParent<CorpsNew.RootController>();
		}

		private void OnEnable()
		{
			selectOfficer.Init(Config.gameSettings.officer.minRank.corps, corpsNew.Commander.officer, OnSelect);
		}

		private void OnSelect(GOAP.UnitOfficer officer)
		{
			// A null choice leaves the commander unchanged, and the page still goes back to Stats.
			if (officer != null)
			{
				GeneralModelInitData init = corpsNew.Commander;
				init.officer = officer;
				// An automatic corps name follows the new officer's last name.
				if (init.isNameAutomatic)
					init.name = init.officer.LastName;
			}

			corpsNew.State = Camp2D.Army.CorpsNew.RootController.EState.Stats;
		}
	}
}
