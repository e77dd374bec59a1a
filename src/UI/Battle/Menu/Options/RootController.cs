/*
 * Options page of the battle menu, whose back button returns the menu to the Normal state.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Battle.Menu.Options {
	[UsedImplicitly]
	public class RootController : global::UIPage_Base
	{
		[UsedImplicitly]
		public void OnBackClick() {
			MonoBehaviourSingleton<BattleUIController>.instance.windows.menu.State = global::UI.Battle.Menu.RootController.EState.Normal;
		}
	}
}
