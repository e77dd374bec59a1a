/*
 * A single notification card shows first, slides to hiddenXPosition after visibleDelay, and asks
 * the panel to remove it after a further hiddenDelay, counting with RuntimeVars.deltaRealTime.
 * Left-clicking a hidden card shows it again with a fresh visible delay. Left-clicking a visible
 * card hides it and focuses the camera on its map position. Init must run first to size the card
 * and start the visible countdown.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPage_Battle_General_NotificationsPanel_Notification : MonoBehaviour, IPointerDownHandler {
  public Image flagImage;
  public Image typeImage;
  public Text notificationText;
  public float hiddenXPosition;

  Vector2 position;

  EMessageState currentState;

  float currentStateDelay;
  public float visibleDelay = 5;
  public float hiddenDelay = 30;

  public enum EMessageState {
    Visible,
    Hidden
  }

  public void Init(Sprite flagSprite, Sprite typeSprite, string text, Vector2 position) {
    if (flagSprite == null) {
      // Without a side flag, the flag image is blacked out.
      flagImage.color = Color.black;
    }
    else {
      flagImage.color = Color.white;
      flagImage.sprite = flagSprite;
    }
    typeImage.sprite = typeSprite;
    notificationText.text = text;
    var textSettings = notificationText.GetGenerationSettings(new Vector2(notificationText.rectTransform.rect.width, 0));
    // Height is the wrapped text height plus 12, with a minimum of 38: 20 becomes 38 and 50
    // becomes 62.
    var height = StringUtil.sharedTextGenerator.GetPreferredHeight(text, textSettings) + 12;
    if (height < 38) {
      height = 38;
    }
    GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

    this.position = position;
    // currentState already defaults to Visible, so the delay is set directly rather than through
    // CurrentState.
    currentStateDelay = visibleDelay;
    GlobalSoundManager.instance.PlayInBattleNotificationEffect();
  }

  void Update() {
    currentStateDelay -= RuntimeVars.deltaRealTime;
    if (currentStateDelay <= 0) {
      switch (currentState) {
        case EMessageState.Visible:
          CurrentState = EMessageState.Hidden;
          break;
        case EMessageState.Hidden:
          MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.RemoveNotification(this);
          break;
        default:
          throw new Exception("Unknown state " + currentState);
      }
    }
  }

  public EMessageState CurrentState {
    get { return currentState; }
    set {
      // Reassigning the same state leaves the delay running; a real change moves the card and
      // restarts the countdown.
      if (currentState == value) {
        return;
      }
      currentState = value;

      var rect = GetComponent<RectTransform>();
      switch (currentState) {
        case EMessageState.Visible:
          rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
          currentStateDelay = visibleDelay;
          break;
        case EMessageState.Hidden:
          rect.anchoredPosition = new Vector2(hiddenXPosition, rect.anchoredPosition.y);
          currentStateDelay = hiddenDelay;
          break;
      }
    }
  }

  public void OnPointerDown(PointerEventData eventData) {
    if (eventData.button != PointerEventData.InputButton.Left) {
      return;
    }
    switch (currentState) {
      case EMessageState.Hidden:
        CurrentState = EMessageState.Visible;
        break;
      case EMessageState.Visible:
        CurrentState = EMessageState.Hidden;
        // A zero position means the card has no map location to focus.
        if (position != Vector2.zero) {
          CameraController.instance.Focus(position);
        }
        break;
    }
  }
}
