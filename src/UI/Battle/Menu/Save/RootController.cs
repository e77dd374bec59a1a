using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.Menu.Save {
	[UsedImplicitly]
	public class RootController : MonoBehaviour {
		public void Show() {
			// Rebuilds the shared save-game view each time the Save page opens; the view is hidden
			// since it last closed, and Init shows it again.
			GetComponentInChildren<global::UI.Shared.SaveGame.RootController>(true).Init();
		}

		[UsedImplicitly]
		public void OnBackClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Normal;
		}
	}
}
