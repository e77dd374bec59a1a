/*
 * Fills the camp time panel. Awake sets the player's side flag. Start then shows the current
 * stage's year, day and month, and description, plus a difficulty badge taken from the side's rank
 * sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Camp2D.StaticContent
{
	public class TimePanel : MonoBehaviour
	{
		public Text		yearText;
		public Text		dayAndMonthText;

		public Image	sideFlag;
		public Sprite	northFlag;
		public Sprite	southFlag;
		public Text		stageDescription;

		public Image	difficultyLevel;
		public Sprite[] rankNorth;
		public Sprite[] rankSouth;

		void	Awake()
		{
			sideFlag.sprite = RuntimeVars.playerSide == ESide.North ? northFlag : southFlag;
		}

		void	Start()
		{
			Campaign.Stage	stage = CampaignController.instance.CurrentStage;
			System.DateTime	date = stage.date.GetDateTime;

			yearText.text = date.ToString( "yyyy" );
			// "d MMMM" prints the day without a leading zero, followed by the full month name in
			// the current culture.
			dayAndMonthText.text = date.ToString( "d MMMM" );
			stageDescription.text = stage.description;


			// Easy and NoAdaptation use index 0, Normal 1, and Hard and Ultimate 2, so each rank
			// array needs at least three sprites. Other difficulty values leave the sprite
			// unchanged.
			switch ( RuntimeVars.difficultyLevel )
			{
			case EDifficulty.Easy:
			case EDifficulty.NoAdaptation:
				difficultyLevel.sprite = RuntimeVars.playerSide == ESide.North ? rankNorth[ 0 ] : rankSouth[ 0 ];
				break;
			case EDifficulty.Normal:
				difficultyLevel.sprite = RuntimeVars.playerSide == ESide.North ? rankNorth[ 1 ] : rankSouth[ 1 ];
				break;
			case EDifficulty.Hard:
			case EDifficulty.Ultimate:
				difficultyLevel.sprite = RuntimeVars.playerSide == ESide.North ? rankNorth[ 2 ] : rankSouth[ 2 ];
				break;
			}
		}
	}
}
