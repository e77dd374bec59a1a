/*
 * Page offering two ways to start the own battle chosen on the own-battle page: as a custom
 * scenario or as the predefined one. Both read that page's CurrentScene, which must be non-null,
 * set its customScenario flag and pass it to LevelManager.LoadOwnBattle. Back and Escape return to
 * the basic difficulty page.
 */
using UnityEngine;

public class UIPage_MainMenu_ChooseCustomScenario : UIPage_Base {

    #region Public Members (3) 

    /// <summary>
    /// The flag is set on the shared settings before the load call, so LoadOwnBattle receives the
    /// battle already marked custom.
    /// </summary>
    public void OnCustomClick() {
        MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.CurrentScene.battle.customScenario = true;
        LevelManager.LoadOwnBattle(MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.CurrentScene.battle);
    }

    public void OnScenarioClick() {
        // Clears the custom flag on the selected battle's shared settings object before loading it.
        MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.CurrentScene.battle.customScenario = false;
        LevelManager.LoadOwnBattle(MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.CurrentScene.battle);
    }

    public void OnBackClick() {
        MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseDifficultyBasic;
    }

    #endregion Public Members 

    void Update() {
		if ( Input.GetKeyDown( KeyCode.Escape ) ) {
			OnBackClick();
		}
	}
    } 
