/*
 * Difficulty page for the basic start flow. Show paints three rank icons for the player's side.
 * Each difficulty button stores its level in RuntimeVars and calls NextPage, which branches on
 * RuntimeVars.startMode: it either loads the chosen historical battle at once or moves on to the
 * custom scenario page. Back and Escape both return to the basic side page, and any start mode
 * other than the two handled ones throws.
 */
using System;
using UnityEngine;

namespace UI.MainMenu.ChooseDifficulty
{
	public class RootController : UIPage_Base {
        public UnityEngine.UI.Image[] rankImage;
        public Sprite[] rankSouth;
        public Sprite[] rankNorth;
		#region Public Members (5) 

		/// <summary>
		/// Indices 0 to 2 match Easy, Normal and Hard, so rankImage, rankNorth and rankSouth each
		/// need at least three entries or this throws.
		/// </summary>
		public override void Show() {
            for (int i = 0; i < 3; ++i)
            {
                rankImage[i].sprite = RuntimeVars.playerSide == ESide.North ? rankNorth[i] : rankSouth[i];
            }

            base.Show();
		}

		public void OnEasyClick() {
			RuntimeVars.difficultyLevel = EDifficulty.Easy;
			NextPage();
		}

		public void OnNormalClick() {
			RuntimeVars.difficultyLevel = EDifficulty.Normal;
			NextPage();
		}

		public void OnHardClick() {
			RuntimeVars.difficultyLevel = EDifficulty.Hard;
			NextPage();
		}

		public void OnBackClick() {
			switch ( RuntimeVars.startMode ) {
				case EStartMode.HistoricalBattle :
				case EStartMode.OwnBattle :
					MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseSideBasic;
					break;
				default:
					throw new Exception( "Unknown mode " + RuntimeVars.startMode );
			}
		}

		#endregion Public Members 

		#region Private Members (1) 

		/// <summary>
		/// Must run after difficultyLevel is set, because a historical start loads the battle right
		/// here. It reads the historical page's CurrentScene, which must be non-null.
		/// </summary>
		private void NextPage() {
			switch ( RuntimeVars.startMode ) {
				case EStartMode.HistoricalBattle :
					LevelManager.LoadHistoricalBattle( MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseHistoricalBattle.CurrentScene.Battle );
					break;
				case EStartMode.OwnBattle :
					MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseCustomScenario;
					break;
				default:
					throw new Exception( "Unknown mode " + RuntimeVars.startMode );
			}
		}

		#endregion Private Members 

		void Update() {
			if ( Input.GetKeyDown( KeyCode.Escape ) ) {
				OnBackClick();
			}
		}
	}
}
