/*
 * Back button of the battle menu's Load page, which returns the menu to its Normal state.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Battle.Menu.Load {
	[UsedImplicitly]
	public class RootController : MonoBehaviour {
		[UsedImplicitly]
		public void OnBackClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Normal;
		}
	}
}
