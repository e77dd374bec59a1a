/*
 * Own battle picker. Awake loads OwnBattlesSettings, clones a template row for each scene and then
 * destroys the template; the selection is cleared every time the page is enabled. Setting
 * CurrentScene deselects the previous row, selects the new one and fills and sizes the
 * description, or empties the text for null. Continue is enabled only while a row is selected and
 * goes to basic side selection, while Back and Escape clear the selection and leave to page None.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseOwnBattle : UIPage_Base {

	[SerializeField]
	private RectTransform sceneElement;

	[SerializeField]
	private Button continueButton;

    [SerializeField]
    private Text battleDescriptionText;

    [SerializeField]
    private RectTransform battleDescriptionPanel;

    UIPage_MainMenu_ChooseOwnBattle_SceneElement currentScene;

	void Awake() {
		var settings = OwnBattlesSettings.Load();

		foreach( OwnBattleSettings battle in settings.scenes ) {
			AddScene( battle );
		}

		Destroy(sceneElement.gameObject);
		// The template reference is dropped once the template is destroyed, and AddScene depends
		// on it, so rows can only be added during Awake.
		sceneElement = null;
	}

	#region Awake/Update Methods (1) 

	public void OnEnable() {
		// Unity calls OnEnable after Awake on the first activation, so this also disables Continue
		// for the first showing; later showings lose any earlier pick.
		CurrentScene = null;
	}

	#endregion Awake/Update Methods 

    void OnRectTransformDimensionsChange()
    {
        // Unlike on the historical page, this runs whether or not the panel is visible. The height
        // is the preferred text height plus 35, with a minimum of 145, so a preferred height of 50
        // gives 145.
        TextGenerationSettings tgs = this.battleDescriptionText.GetGenerationSettings(new Vector2(battleDescriptionText.rectTransform.rect.width, 0));
        this.battleDescriptionPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(StringUtil.sharedTextGenerator.GetPreferredHeight(battleDescriptionText.text, tgs) + 35f, 145f));

    }


	#region Private Methods (1) 

	private void AddScene( OwnBattleSettings battle ) {
		var instElement = (RectTransform)Instantiate(sceneElement);
		instElement.SetParent(sceneElement.parent, false);
		var element = instElement.GetComponent<UIPage_MainMenu_ChooseOwnBattle_SceneElement>();
		// Clones are not activated here, so each row keeps the template's active state.
		element.Init(battle);
	}

	#endregion Private Methods 



	public UIPage_MainMenu_ChooseOwnBattle_SceneElement CurrentScene {
		get {
			return currentScene;
		}
		set {
			// There is no same-value check, so reassigning the current row deselects and reselects
			// it, which restarts the camera focus.
			if (currentScene != null)
			{
				currentScene.Selected = false;
			}
			
			currentScene = value;
            
            if (currentScene != null)
			{
				currentScene.Selected = true;
				battleDescriptionText.text = currentScene.battle.BattleDescription;
                OnRectTransformDimensionsChange();
            }
            else
            {
                battleDescriptionText.text = string.Empty;
            }

			continueButton.interactable = currentScene != null;
		}
	}

	#region Public Members (3) 

	public void OnContinueClick() {
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseSideBasic;
    }

	public void OnBackClick() {
		CurrentScene = null;
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.None;
	}

	#endregion Public Members 

	void Update() {
		if ( Input.GetKeyDown( KeyCode.Escape ) ) {
			OnBackClick();
		}
	}
    }
