/*
 * Kind-choice buttons for the new-brigade screen; each creates a brigade of that kind through the
 * parent controller's Init, which then moves to the stats step.
 */
using UnityEngine;

namespace UI.Camp2D.Army.BrigadeNew.KindState
{
	public class RootController : MonoBehaviour
	{
		UI.Camp2D.Army.BrigadeNew.RootController brigadeNewController;

		void Awake()
		{
			brigadeNewController = GetComponentInParent<UI.Camp2D.Army.BrigadeNew.RootController>();
		}

		public void OnInfantryClick()
		{
			brigadeNewController.Init(EUnitKind.Infantry);
		}

		public void OnArtilleryClick()
		{
			brigadeNewController.Init(EUnitKind.Artillery);
		}

		public void OnCavalryClick()
		{
			brigadeNewController.Init(EUnitKind.Cavalry);
		}

		public void OnSkirmisherClick()
		{
			brigadeNewController.Init(EUnitKind.Skirmish);
		}

	}
}
