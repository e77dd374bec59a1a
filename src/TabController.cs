using UnityEngine;

public class TabController : MonoBehaviour {
	[SerializeField] private TabPage[] pages;
	[SerializeField] private TabPage currentPage;	// must be null or one of the pages from 'pages' field
	
	private void Awake() {
		// Awake only activates currentPage. Other pages keep the active state they have in the
		// scene.
		for (int i = pages.Length - 1; i >= 0; i--) {
			pages[i].tabController = this;
		}
		if (currentPage != null) {
			currentPage.Active = true;
		}
	}
	
	public TabPage CurrentPage {
		set {
			// Reselecting the same page does nothing. Setting null turns the current page off and
			// leaves none active.
			if (value == currentPage) {
				// no need to deal with activation
				return;
			}
			if (currentPage != null) {
				currentPage.Active = false;
			}
			currentPage = value;
			if (currentPage != null) {
				currentPage.Active = true;
			}
		}
	}
}
