/*
 * Campaign difficulty page where Show paints three rank icons for the player's side. Each
 * difficulty button stores a level in RuntimeVars and copies the matching rank sprite onto the
 * take-a-lead page, then switches to that page. It also posts 5 and the level index to a
 * StackPanel if one exists and logs an analytics event. Back and Escape return to campaign side
 * selection and hide this page's id in the StackPanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPage_MainMenu_ChooseDifficultyCampaign : UIPage_Base
{
    public UnityEngine.UI.Image[] rankImage;
    public Sprite[] rankSouth;
    public Sprite[] rankNorth;
    /// <summary>
    /// Checked only by Hard; when it is on, Hard becomes HardNoAdaptation.
    /// </summary>
    public Toggle toggle;
    /// <summary>
    /// Checked only by Easy; when it is on, Easy becomes EasyNoAdaptation.
    /// </summary>
    public Toggle noAdaptationToggle;

    /// <summary>
    /// Passed to StackPanel.Hide on Back.
    /// </summary>
    public int id;

    #region Public Members (7)

    public override void Show()
    {
        for (int i = 0; i < 3; ++i)
        {
            rankImage[i].sprite = RuntimeVars.playerSide == ESide.North ? rankNorth[i] : rankSouth[i];
        }

        base.Show();
    }

    public void OnEasyClick()
    {
        RuntimeVars.difficultyLevel = noAdaptationToggle.isOn ? EDifficulty.EasyNoAdaptation : EDifficulty.Easy;
        // The sprite is copied after Show has set rankImage for the current side, so the
        // take-a-lead page shows the side-specific rank.
        MonoBehaviourSingleton<MainMenuUIController>.instance.pages.takeALead.rankImg.sprite = rankImage[0].sprite;
        MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.TakeALead;


        var panel = FindObjectOfType<StackPanel>();

        if (panel != null) panel.Post(5, 0);

        // Logs Easy even when EasyNoAdaptation was chosen.
        GAUtil.LogEvent("StartCampaign", "Difficulty", "Easy", 1);

    }

    public void OnNormalClick()
    {
        RuntimeVars.difficultyLevel = EDifficulty.Normal;
        MonoBehaviourSingleton<MainMenuUIController>.instance.pages.takeALead.rankImg.sprite = rankImage[1].sprite;
        MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.TakeALead;


        var panel = FindObjectOfType<StackPanel>();
        if (panel != null) panel.Post(5, 1);

        GAUtil.LogEvent("StartCampaign", "Difficulty", "Normal", 1);
    }

    public void OnHardClick()
    {
        RuntimeVars.difficultyLevel = toggle.isOn ? EDifficulty.HardNoAdaptation : EDifficulty.Hard;

        MonoBehaviourSingleton<MainMenuUIController>.instance.pages.takeALead.rankImg.sprite = rankImage[2].sprite;
        MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.TakeALead;

        var panel = FindObjectOfType<StackPanel>();
        if (panel != null) panel.Post(5, 2);

        // Logs the enum name, so the label is Hard or HardNoAdaptation depending on the toggle.
        GAUtil.LogEvent("StartCampaign", "Difficulty", RuntimeVars.difficultyLevel.ToString(), 1);
    }

    public void OnBackClick()
    {
        MonoBehaviourSingleton<MainMenuUIController>.instance.CurrentPage = MainMenuUIController.EPage.ChooseSideCampaign;

        var panel = FindObjectOfType<StackPanel>();
        if (panel != null) panel.Hide(id);
    }

    #endregion Public Members 

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnBackClick();
        }
    }
}
