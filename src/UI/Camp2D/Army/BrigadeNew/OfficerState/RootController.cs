/*
 * Officer step of the new-brigade screen: on enable it opens the shared officer picker with the
 * minimum rank for the brigade's kind and the current officer, then returns to stats on selection.
 */
using UnityEngine;
using UI.Shared.SelectOfficer;
using GOAP;

namespace UI.Camp2D.Army.BrigadeNew.OfficerState
{
	public class RootController : MonoBehaviour
	{
		Shared.SelectOfficer.RootController selectOfficer;
        UI.Camp2D.Army.BrigadeNew.RootController brigadeNew;

		void Awake()
		{
			selectOfficer = GetComponentInChildren<Shared.SelectOfficer.RootController>();
			brigadeNew = GetComponentInParent<UI.Camp2D.Army.BrigadeNew.RootController>();
		}

		void OnEnable()
		{
			selectOfficer.Init(Config.gameSettings.officer.minRank.GetRank(brigadeNew.brigade.Kind), brigadeNew.Officer, OnSelect);
		}

		void OnSelect(UnitOfficer officer)
		{
			// A null choice keeps the current officer, and the screen goes back to stats either
			// way.
			if (officer != null)
				brigadeNew.Officer = officer;
			
			brigadeNew.State = UI.Camp2D.Army.BrigadeNew.RootController.EState.Stats;
		}
	}
}
