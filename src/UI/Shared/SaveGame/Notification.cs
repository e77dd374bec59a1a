/*
 * Shows a message for a limited time using a UnityTimer timeout, then hides itself and, if asked,
 * calls the parent RootController's OnBackClick. timeout holds the pending timer id, or -1 when
 * none is pending.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

namespace UI.Shared.SaveGame
{
  public class Notification : MonoBehaviour
  {
    [SerializeField] Text messageText;
    bool backOnFinish;
    int timeout = -1;

    public void Show(string message, float delay, bool backOnFinish)
    {
      messageText.text = message;
      this.backOnFinish = backOnFinish;
      // Showing again cancels the earlier timer, so only the latest message's delay applies.
      if (timeout >= 0)
        UnityTimer.Timer.RemoveTimeout(timeout);
      timeout = UnityTimer.Timer.SetTimeout(OnTimeout, delay);
      gameObject.SetActive(true);
    }

    void OnTimeout()
    {
      timeout = -1;
      Hide();
      if (backOnFinish)
        GetComponentInParent<RootController>().OnBackClick();
    }

    public void Hide()
    {
      if (timeout >= 0)
      {
        UnityTimer.Timer.RemoveTimeout(timeout);
        timeout = -1;
      }
      gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes a pending timer so OnTimeout does not run after the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
      if (timeout >= 0)
      {
        UnityTimer.Timer.RemoveTimeout(timeout);
        timeout = -1;
      }
    }
  }
}
