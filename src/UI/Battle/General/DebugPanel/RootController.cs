/*
 * Switches the debug panel between its pages by toggling their game objects. CurrentPage hides the
 * old page's object and shows the new one, and None stands for no page.
 */
using System;
using UnityEngine;

namespace UI.Battle.General.DebugPanel {
	public class RootController : MonoBehaviour {
		public enum EPage {
			None,
			Main,
			Finish
		}

		[Serializable]
		public struct Pages {
			public Main.RootController main;
			public Finish.RootController finish;
		}

		[SerializeField]
		private Pages pages;

		private EPage currentPage;

		private void Awake() {
			Destroy(gameObject);
		}

		private void Start() {
			CurrentPage = EPage.Main;
		}

		public EPage CurrentPage {
			get {
				return currentPage;
			}
			set {
				// Setting the same page again does nothing, so the page is not toggled twice.
				if (currentPage == value) {
					return;
				}
				MonoBehaviour makeActivePageInactive = GetPage(currentPage);
				if (makeActivePageInactive != null) {
					makeActivePageInactive.gameObject.SetActive(false);
				}
				// The old page is hidden before currentPage changes, because GetPage reads the
				// value passed in.
				currentPage = value;
				makeActivePageInactive = GetPage(currentPage);
				if (makeActivePageInactive != null) {
					makeActivePageInactive.gameObject.SetActive(true);
				}
			}
		}

		private MonoBehaviour GetPage(EPage page) {
			switch (page) {
				case EPage.Main:
					return pages.main;
				case EPage.Finish:
					return pages.finish;
				case EPage.None:
					return null;
				default:
					// Any enum value outside the three listed throws.
					throw new Exception("Unknown page: " + page);
			}
		}
	}
}
