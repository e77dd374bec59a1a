/*
 * Mission-completion window. Open shows the current mission's continue message and a side-specific
 * background. Closing it by left click or an outside action advances to the next mission.
 */
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class WndMissionFinished : Window, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField] private Text message;
	[SerializeField] private Image background;
	[SerializeField] private Sprite[] images;

	public void OnPointerClick( PointerEventData eventData )
	{
		if( PointerEventData.InputButton.Left == eventData.button )
		{
			GlobalSoundManager.instance.PlayStartBattleEffect();
			Close();
		}
	}

	public override void OnOutsideAction()
	{
		Close();
	}

	/// <summary>
	/// After the base close, every call starts the next mission.
	/// </summary>
	public override void Close()
	{
		base.Close();
		BattleLogic.instance.missionManager.StartNextMission();
	}

	public void OnPointerDown( PointerEventData eventData )
	{

	}

	public void OnPointerUp( PointerEventData eventData )
	{

	}

	public override void Open( WindowsController windowsController )
	{
		message.text = BattleLogic.instance.missionManager.CurrentMission.ContinueMessage.ToUpper();
		// The player side is cast to an index, so images needs one sprite for each side value.
		background.sprite = images[(int)RuntimeVars.playerSide];
		base.Open( windowsController );
	}
}
