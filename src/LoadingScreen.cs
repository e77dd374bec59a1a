/*
 * Shows a loading overlay with a random picture and tip, then runs a caller's callback a frame
 * later. Show activates the object and enables Update, which counts frames. On the second Update
 * it disables itself, schedules Hide after showMinTime, and invokes the callback.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField]
    private Text tips;
    [SerializeField]
    private Image picture;
    [SerializeField]
    private float showMinTime;
    [SerializeField]
    private Sprite[] preloadingScreen;
    [SerializeField]
    private LocalizedString[] messages;
    private Action callback;
    
    /// <summary>
    /// Number of Update calls since the last Show; the callback fires when it reaches 2.
    /// </summary>
    private int counter;

    private void Update()
    {
        // Waiting for the second Update gives the overlay at least one frame on screen before the
        // callback's work starts. Because Hide is scheduled before the callback runs, showMinTime
        // counts from that moment.
        if (++counter == 2)
        {
            enabled = false;
            UnityTimer.Timer.SetTimeout(Hide, showMinTime);
            if (callback != null)
            {
                callback();
            }
        }
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show(Action callback)
    {
        // enabled stays true from Show until the callback fires, so a second Show during that
        // window throws.
        if (enabled)
        {
            throw new Exception("Duplicate call");
        }
        // If the overlay is still up from an earlier load, the callback runs at once and no new
        // tip or picture is chosen.
        if (gameObject.activeSelf)
        {
            callback();
        }
        else
        {
            this.callback = callback;
            counter = 0;
            enabled = true;
            ShowTips();
            gameObject.SetActive(true);
        }
    }

    private void ShowTips()
    {
        // Random.Range with integers excludes the upper bound, so both arrays must be non-empty or
        // indexing throws.
        var msgIndex = UnityEngine.Random.Range(0, messages.Length);
        var ppIndex = UnityEngine.Random.Range(0, preloadingScreen.Length);
        picture.sprite = preloadingScreen[ppIndex];
        tips.text = messages[msgIndex];
    }
}
