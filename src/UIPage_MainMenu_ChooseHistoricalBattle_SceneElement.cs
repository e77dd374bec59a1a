/*
 * Row for one historical battle in the picker. Init stores the settings, writes the battle name
 * and fetches the matching global map marker. The Selected setter then moves that marker between
 * Selected and Hidden and starts or stops the camera focus on it. A left click makes this row the
 * controller's CurrentScene, a double click continues straight to side selection, and hover
 * toggles an overlay.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

public class UIPage_MainMenu_ChooseHistoricalBattle_SceneElement : MonoBehaviour,
	IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

    #region Fields (4) 

    /// <summary>
    /// Assigned in the inspector; clicks write this page's CurrentScene.
    /// </summary>
    [SerializeField]
    private UIPage_MainMenu_ChooseHistoricalBattle controller;

    [SerializeField]
    private GameObject selectionObject;

    [SerializeField]
    private GameObject overObject;

    [SerializeField]
    private Text elementText;

    private HistoricalBattleSettings battle;

    private GlobalMap.BattleMarker marker;

    #endregion Fields 

    #region Public Methods (1) 

    /// <summary>
    /// Must run before Selected is set, because the setter uses the marker fetched here.
    /// </summary>
    public void Init( HistoricalBattleSettings battle ) {
		this.battle = battle;
		elementText.text = battle.BattleName;

		GlobalMap.RootController rootController = MonoBehaviourSingleton<GlobalMap.RootController>.instance;
		marker = rootController.GetMarker( battle.sceneMarker );
		// The marker starts with no campaign data and the Main battle type.
		marker.Init( null, Campaign.EBattleType.Main );
	}

    #endregion Public Methods 

    #region Properties (2) 

    public bool Selected {
		get {
			return selectionObject.activeSelf;
		}
		set {
			selectionObject.SetActive(value);
			// Clears the hover overlay on every change; OnPointerEnter can show it again, even
			// over a selected row.
			overObject.SetActive(false);

			if (value) {
				marker.State = GlobalMap.BattleMarker.EState.Selected;
				MonoBehaviourSingleton<GlobalMap.CameraController>.instance.FocusAnimate( marker.transform.position );
			} else {
				marker.State = GlobalMap.BattleMarker.EState.Hidden;
				MonoBehaviourSingleton<GlobalMap.CameraController>.instance.StopAnimation();
			}
		}
	}

	public HistoricalBattleSettings Battle {
		get {return battle;}
	}

	#endregion Properties 

	#region IPointerClickHandler Members

	public void OnPointerClick( PointerEventData eventData ) {
		if ( eventData.button == PointerEventData.InputButton.Left ) {
			controller.CurrentScene = this;

            if (LobbySound.instance != null)
                LobbySound.instance.SelectBattle();

            // A clickCount above 1 means a repeated click. The selection above has already run, so
            // Continue finds a scene set.
            if (eventData.clickCount > 1)
            {
                MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseHistoricalBattle.OnContinueClick();
            }
		}
	}

	#endregion

	#region IPointerEnterHandler Members

	public void OnPointerEnter( PointerEventData eventData ) {
		overObject.SetActive(true);
	}

	#endregion

	#region IPointerExitHandler Members

	public void OnPointerExit( PointerEventData eventData ) {
		overObject.SetActive(false);
	}

	#endregion
   }
