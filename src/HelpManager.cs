/*
 * Shows an in-game help browser panel. Opening a link mutes music and sound, pauses the battle and
 * queues the page; Update hands the page to the browser once it has loaded. Hide restores the
 * saved volumes and speed, and resets the queued page to home. Resize toggles the panel between
 * its normal size and 90% of the screen.
 */
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using UnityEngine.UI;

public class HelpManager : MonoBehaviour
{
    public Browser browser;
    public string root = "localGame://guide/";
    public string home = "localGame://guide/index.html";

    /// <summary>
    /// Page waiting to be loaded; Update sends it once the browser reports loaded and then clears
    /// it.
    /// </summary>
    string link = string.Empty;

    float prevSpeed;


    [SerializeField]
    RectTransform rectTransform;
    [SerializeField]
    Image resizeButton;
    [SerializeField]
    Sprite[] resizeButtonSprites;

    float musicValue, soundValue;

    /// <summary>
    /// Zero means the panel is at normal size; otherwise it holds the size to restore when
    /// shrinking back.
    /// </summary>
    Vector2 min = Vector2.zero;

    public void HandleLink(string link)
    {
        bool wasOpen = gameObject.activeSelf;
        gameObject.SetActive(true);

        // Volumes come from the saved options, and Hide restores these values rather than the
        // muted levels.
        musicValue = SavedConfigManager.currentOptions.musicVolume;
        soundValue = SavedConfigManager.currentOptions.soundVolume;

        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Screen.height * 0.8f);
        SoundController.musicLevel = 0;
        SoundController.volumeLevel = 0;

        if (BattleLogic.instance != null)
        {
            // Saving the speed only on first opening keeps a second link from recording the paused
            // speed of 0 as the one to restore.
            if (!wasOpen)
                prevSpeed = BattleLogic.instance.GameSpeed;
            BattleLogic.instance.GameSpeed = 0;
        }
        Debug.Log(root + link);

        this.link = root + link;
    }

    public void Hide()
    {
       SoundController.musicLevel = musicValue;
        SoundController.volumeLevel = soundValue;

        link = home;
        if (BattleLogic.instance != null)
        {
            BattleLogic.instance.GameSpeed = prevSpeed;
        }
        gameObject.SetActive(false);
    }

    public void Resize()
    {
        if (min == Vector2.zero)
        {

            min = rectTransform.sizeDelta;
            resizeButton.sprite = resizeButtonSprites[0];
            rectTransform.sizeDelta = new Vector2(Screen.width * 0.9f, Screen.height * 0.9f);
        }
        else
        {
            rectTransform.sizeDelta = min;
            resizeButton.sprite = resizeButtonSprites[1];
            min = Vector2.zero;
        }
    }

    public void Home()
    {
        link = home;
    }

    void Update()
    {
        if(browser.IsLoaded && !string.IsNullOrEmpty(link))
        {
            browser.Url = link;
            link = string.Empty;
        }
    }
}
