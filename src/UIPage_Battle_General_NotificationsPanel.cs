/*
 * Keeps a stack of at most maxMessages notification cards, newest at the bottom. AddNotification
 * clones the prefab beside it, fills the clone and trims the oldest cards. A card calls
 * RemoveNotification when its hidden time runs out. After either change, RefreshMessages lays the
 * cards out again from the top down.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public class UIPage_Battle_General_NotificationsPanel : MonoBehaviour {
  public RectTransform notificationPrefab;
  public Sprite northFlag;
  public Sprite southFlag;

  public int maxMessages = 5;
  public int messagesInterval = 2;

  List<UIPage_Battle_General_NotificationsPanel_Notification> notifications;

  [UsedImplicitly]
  void Awake() {
    // One extra slot because a card is added before the oldest ones are trimmed.
    notifications = new List<UIPage_Battle_General_NotificationsPanel_Notification>(maxMessages + 1);
  }

  public void RemoveNotification(UIPage_Battle_General_NotificationsPanel_Notification notification) {
    // Calls before Awake are ignored; a card that is not in the list is not destroyed.
    if (notifications == null) {
      return;
    }
    if (notifications.Remove(notification)) {
      Destroy(notification.gameObject);
      RefreshMessages();
    }
  }

  public void AddNotification(ESide side, string text, Vector2 position, string typeSpriteName) {
    if (notifications == null) {
      return;
    }
    StringUtil.ReplaceTime(ref text, BattleLogic.instance.BattleTime);
    Sprite flagSprite;
    switch (side) {
      case ESide.North:
        flagSprite = northFlag;
        break;
      case ESide.South:
        flagSprite = southFlag;
        break;
      default:
        flagSprite = null;
        break;
    }
    var go = (RectTransform) Instantiate(notificationPrefab);
    go.SetParent(notificationPrefab.parent, false);
    var notification = go.GetComponent<UIPage_Battle_General_NotificationsPanel_Notification>();
    notification.Init(flagSprite, Resources.Load<Sprite>("GUI/Textures/Messages/" + typeSpriteName), text, position);
    notifications.Add(notification);
    go.gameObject.SetActive(true);

    while (notifications.Count > maxMessages) {
      Destroy(notifications[0].gameObject);
      notifications.RemoveAt(0);
    }
    RefreshMessages();
  }

  void RefreshMessages() {
    var accH = 0f;
    var count = notifications.Count;
    for (var i = 0; i < count; i++) {
      var rect = notifications[i].GetComponent<RectTransform>();
      rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -accH);
      // Each card sits below the previous ones plus the gap: heights 38 and 50 with interval 2
      // place the cards at y 0, -40 and -92.
      accH += rect.rect.height + messagesInterval;
    }
  }
}
