/*
 * Holds the camp's static panels. Awake activates the battle start panel during a multi-day battle
 * or an own-battle start, and otherwise the mode selector. Help clicks are passed to the help
 * manager as links.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UI.Camp2D.StaticContent
{
	public class RootController : MonoBehaviour
	{
		public MenuPanel		menuPanel;
		public ModeSelector		modeSelector;
		public BattleStartPanel	battleStartPanel;
		public ResPanel.RootController		resPanel;
		public TimePanel		timePanel;

		void	Awake()
		{
			if ( MultiDayController.instance != null || RuntimeVars.startMode == EStartMode.OwnBattle )
				battleStartPanel.gameObject.SetActive( true );
			else
				modeSelector.gameObject.SetActive( true );
		}

		public void	OnHelpClick( string page )
		{
			Camp2DUIController.instance.helpManager.HandleLink( page );
		}

		public void	Destroy()
		{
			resPanel.Destroy();
		}
	}
}
