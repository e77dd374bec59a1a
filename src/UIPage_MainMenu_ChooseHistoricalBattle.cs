/*
 * Historical battle picker. Awake loads HistoricalBattlesSettings, clones a template row for each
 * scene and then destroys the template; each row drives a marker on the global map. Setting
 * CurrentScene swaps the selection between rows, shows and sizes the description panel, and
 * enables Continue only while a row is selected. Continue goes to basic side selection, while Back
 * and Escape clear the selection and leave to page None.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseHistoricalBattle : UIPage_Base {
	[SerializeField]
	private RectTransform sceneElement;

	[SerializeField]
	private Button continueButton;

	[SerializeField]
	private ScrollRect scenesScroll;

    [SerializeField]
    private Text battleDescriptionText;

    [SerializeField]
    private RectTransform battleDescriptionPanel;

    private UIPage_MainMenu_ChooseHistoricalBattle_SceneElement currentScene;

	void Awake() {
		var settings = HistoricalBattlesSettings.Load();

		foreach ( var battle in settings.scenes ) {
			AddScene( battle );
		}

		// Starts disabled because nothing is selected yet.
		continueButton.interactable = false;
		// Destroyed only after all clones exist, because AddScene clones from this template and
		// parents each clone to its parent.
		Destroy(sceneElement.gameObject);
	}

	#region Awake/Update Methods (1) 

	public void OnEnable() {
		// 1 is the top of a ScrollRect's vertical range, so the list reopens scrolled to the top.
		scenesScroll.verticalNormalizedPosition = 1;
	}

	#endregion Awake/Update Methods 

	#region Private Methods (1) 

	private void AddScene( HistoricalBattleSettings battle ) {
		var instElement = (RectTransform)Instantiate(sceneElement);
		instElement.SetParent( sceneElement.parent, false );
		var element = instElement.GetComponent<UIPage_MainMenu_ChooseHistoricalBattle_SceneElement>();
		element.Init(battle);

        // Clones are activated explicitly, so the template itself may stay inactive in the scene.
        instElement.gameObject.SetActive(true);
    }

	#endregion Private Methods 

	public UIPage_MainMenu_ChooseHistoricalBattle_SceneElement CurrentScene {
		get {
			return currentScene;
		}
		set {
			// Reselecting the same row returns early, so the camera focus is not restarted.
			if ( currentScene == value ) return;
			
			if (currentScene != null)
			{
				currentScene.Selected = false;
			}
			
			currentScene = value;
            
            if (currentScene != null)
			{
				currentScene.Selected = true;
				battleDescriptionText.text = currentScene.Battle.BattleDescription;
				this.battleDescriptionPanel.gameObject.SetActive(true);
				// Called directly because the panel height must follow the new text even when no
				// rect has changed.
				OnRectTransformDimensionsChange();
			}
			else
			{
				battleDescriptionPanel.gameObject.SetActive(false);
			}

			continueButton.interactable = currentScene != null;
		}
	}

    void OnRectTransformDimensionsChange()
    {
        // Skipped while the panel is hidden, which includes the time before any scene is chosen.
        if (!this.battleDescriptionPanel.gameObject.activeSelf) return;

        TextGenerationSettings tgs = this.battleDescriptionText.GetGenerationSettings(new Vector2(battleDescriptionText.rectTransform.rect.width, 0));
        // Height is the text's preferred height at the current width plus 35, with a minimum of
        // 145. For example, a preferred height of 80 gives 145 and one of 200 gives 235.
        this.battleDescriptionPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(StringUtil.sharedTextGenerator.GetPreferredHeight(battleDescriptionText.text, tgs) + 35f, 145f));

    }
    #region Public Members (3) 

    public void OnContinueClick() {
		MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseSideBasic;
    }

	public void OnBackClick() {
		// Clearing the selection first deselects the row, which hides its marker and stops the
		// camera animation.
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
