/*
 * Refreshes the perk and upgrade panels each time the stats view is enabled.
 */
using UnityEngine;

namespace UI.Camp2D.Army.CorpsInfo.StatsState
{
	public class RootController : MonoBehaviour
	{
		public PerkPanel perkPanel;
		public SelectPerkWnd selectPerkWnd;
		public UpgradePanel upgradePanel;

		#region Unity

		private void OnEnable()
		{
			UpdateContent();
		}

#endregion

		#region UI

		public void OnCancelClick()
		{
			// Re-initialises with the same corps and cycles through None back to Stats. This
			// deactivates and reactivates the child panels, so their OnEnable handlers redraw from
			// the corps.
			CorpsInfo.RootController match = Camp2DUIController.instance.pages.army.corpsInfo;
			match.Init(match.corps);
			match.State = CorpsInfo.RootController.EState.None;
			match.State = CorpsInfo.RootController.EState.Stats;
		}

		public void OnApplyClick()
		{
		}

#endregion

		public void UpdateContent()
		{
			perkPanel.UpdateContent();
			upgradePanel.UpdateContent();
		}
	}
}
