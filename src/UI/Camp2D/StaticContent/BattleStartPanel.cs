/*
 * Sets a panel's label and starts the next battle on a left click. When a MultiDayController
 * instance exists, the label reads continue and the click resumes the ongoing battle. Otherwise it
 * reads start and launches the current stage's main battle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Camp2D.StaticContent
{
	public class BattleStartPanel : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private Text	buttonName;


		void	Awake()
		{
			buttonName.text = MultiDayController.instance != null ? I2.Loc.ScriptLocalization.Get( "Camp/StaticContent/ButtonContinue" ) : I2.Loc.ScriptLocalization.Get( "Camp/StaticContent/ButtonStartBattle" );
		}

		public void	OnPointerClick( PointerEventData eventData )
		{
			if ( eventData.button == PointerEventData.InputButton.Left )
			{
				if ( MultiDayController.instance != null )
					CampaignController.instance.ContinueBattle();
				else
					CampaignController.instance.StartBattle( CampaignController.instance.CurrentStage.mainBattle );
			}
		}
	}
}
