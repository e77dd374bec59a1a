/*
 * Row for one own battle in the picker. Init stores the settings in the public battle field, which
 * this page and the custom scenario page read later. It also writes the name and fetches the
 * global map marker of the first historical battle the settings list. Selected moves that marker
 * between Selected and Hidden and starts or stops the camera focus. A left click selects the row
 * on its controller, and a double click continues to side selection.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = System.Object;

public class UIPage_MainMenu_ChooseOwnBattle_SceneElement : MonoBehaviour,
	IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

	#region Fields (4) 

	/// <summary>
	/// Not serialized, so it is filled only by Init at runtime.
	/// </summary>
	[NonSerialized]
	public OwnBattleSettings battle;
    [SerializeField]
    private UIPage_MainMenu_ChooseOwnBattle controller;

    [SerializeField]
    private GameObject selectionObject;

    [SerializeField]
    private GameObject overObject;

    [SerializeField]
    private Text elementText;

    private GlobalMap.BattleMarker marker;

	#endregion Fields 

	#region Public Methods (1) 

	public void Init( OwnBattleSettings battle ) {
		this.battle = battle;
		elementText.text = battle.BattleName;

		GlobalMap.RootController rootController = MonoBehaviourSingleton<GlobalMap.RootController>.instance;
		// Requires historicalBattle to hold at least one entry, and only the first entry places
		// the marker.
		marker = rootController.GetMarker( battle.historicalBattle[0].sceneMarker );
		marker.Init( null, Campaign.EBattleType.Main );
	}



	#endregion Public Methods 

	#region Properties (1) 

	public bool Selected {
		get {
			return selectionObject.activeSelf;
		}
		set {
			selectionObject.SetActive(value);
			// The hover overlay is dropped on every change.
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

	#endregion Properties 

	#region IPointerClickHandler Members

	public void OnPointerClick( PointerEventData eventData ) {
		if ( eventData.button == PointerEventData.InputButton.Left ) {
			controller.CurrentScene = this;

            if (LobbySound.instance != null)
                LobbySound.instance.SelectBattle();

            // The selection is applied before this check, so the own battle page's Continue has a
            // scene to carry forward.
            if (eventData.clickCount > 1)
            {
                MonoBehaviourSingleton<MainMenuUIController>.instance.pages.chooseOwnBattle.OnContinueClick();
            }
        }
	}

	#endregion

	#region IPointerEnterHandler Members

	public void OnPointerEnter( PointerEventData eventData ) {
		// Unlike historical rows, a selected row here shows no hover overlay.
		if ( Selected ) return;
		overObject.SetActive(true);
	}

	#endregion

	#region IPointerExitHandler Members

	public void OnPointerExit( PointerEventData eventData ) {
		overObject.SetActive(false);
	}

	#endregion
    }
