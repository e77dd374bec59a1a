/*
 * Barracks page holding the academy, reserve and action panels and the single selection they
 * share. The setter deselects the old row, then selects the new one, which lets that row set up
 * the action panel. Setting null disables the action panel instead. The selection is cleared on
 * disable and before every content refresh.
 */
namespace UI.Camp2D.Barracks {
	public class RootController : UIPage_Base {
		public AcademyPanel academyPanel;
		public ReservePanel reservePanel;
		public ActionPanel actioPanel;

		iSelectable selectedElement;

		void OnEnable() {
			UpdateContent();
		}

		void OnDisable() {
			SelectedElement = null;
		}

		public iSelectable SelectedElement {
			get {
				return selectedElement;
			}
			set {
				if (selectedElement == value) {
					return;
				}

				if (selectedElement != null) {
					selectedElement.Selected = false;
				}

				selectedElement = value;

				if (selectedElement != null) {
					selectedElement.Selected = true;
				} else {
					actioPanel.Disable();
				}
			}
		}

		public void UpdateContent() {
			// Cleared before rows are reused, so no highlighted row or action panel keeps pointing
			// at an officer whose row may change.
			SelectedElement = null;

			academyPanel.UpdateContent();
			reservePanel.UpdateContent();
		}

		public void Destroy() {
		}
	}
}
