/*
 * Drives the in-game bug report panel. F11 or ShowBugReporter stores the battle speed and sets it
 * to 0, grabs a screenshot, and opens the panel; SendReport turns the form into a report through
 * UnityBugReporter. Update then feeds the pending report frame time for its attachments, submits
 * it once it is ready and the reporter is idle, and drops it right after. The component also saves
 * debug games periodically and when the panel opens, and forwards the reporter's result
 * notifications to the battle UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class BugReporterUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently created instance wins.
    /// </summary>
    public static BugReporterUI instance;
    
    public GameObject reportPanel;
    
    public InputField header;
    public InputField description;
    public Button sendButton;

    public Dropdown dropDown;
    
    private Texture2D screenShot;
    /// <summary>
    /// Battle speed from before the panel opened, restored by SetDefault.
    /// </summary>
    private float speed;
    
    /// <summary>
    /// Set by ShowBugReporter and consumed by Update, which activates the panel.
    /// </summary>
    private bool  makingScreenShot;

    private BugReport report;

    [NonSerialized]
    public bool isActive;
    /// <summary>
    /// True while a capture coroutine is pending.
    /// </summary>
    private bool bIsLocked;
    UnityBugReporter bugReporter;

    public static void Init()
    {
        Instantiate(Resources.Load<GameObject>("GUI/Prefabs/BugReporter"));
    }
    
    void Awake()
    {
        instance = this;
        bugReporter = GetComponent<UnityBugReporter>();
        bugReporter.Init();
        // First save after 5 seconds, then every 600 / gameTimeRatio seconds; a ratio of 10 gives
        // one save a minute.
        InvokeRepeating("RecordState", 5f, 600f / Config.gameSettings.other.gameTimeRatio);
    }

    public void RecordState()
    {
        if (BattleLogic.instance == null)
            return;

        SaveGame("reporter");
    }
    
    private void SaveGame(string fileName)
    {
        // Skips only when a battle exists and its current mission is inactive; without a battle a
        // save is attempted.
        if (BattleLogic.instance != null && !BattleLogic.instance.missionManager.CurrentMission.Active)
            return;

        try
        {
            var game = new global::Save.Game(false);
            game.summaryInfo.slotName = fileName;

            // For example, the name "reporter" is saved as debugSavesFolder, a separator, then
            // "reporter".
            game.Save(DebugPaths.debugSavesFolder + Path.DirectorySeparatorChar + fileName);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }
    
    public void ShowBugReporter()
    {
        if (reportPanel != null)
        {
            makingScreenShot = true;

            isActive = true;
            if (BattleLogic.instance != null)
            {
                speed = BattleLogic.instance.GameSpeed;
                BattleLogic.instance.GameSpeed = 0;
            }

            MakeScreen(this, OnCapturingComplete);
            
            // This extra save, named "reporterOpen", is attempted only when a campaign controller
            // exists.
            if (CampaignController.instance != null)
                SaveGame("reporterOpen");
        }
    }

    void OnCapturingComplete(Texture2D screenshot)
    {
        screenShot = screenshot;
    }
    
    private IEnumerator CaptureScreenshot(Action<Texture2D> onCaptureComplete)
    {
        // Waiting for the end of the frame lets ReadPixels read the finished frame.
        yield return new WaitForEndOfFrame();

        var texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        texture.Apply();

        if (onCaptureComplete != null)
        {
            onCaptureComplete(texture);
        }

        // The lock is released only after the callback has received the texture.
        bIsLocked = false;
    }

    public void MakeScreen(MonoBehaviour caller, Action<Texture2D> onCaptureComplete)
    {
        // While a capture is pending, this call reports null at once instead of starting a second
        // coroutine.
        if (bIsLocked)
        {
            if (onCaptureComplete != null)
            {
                onCaptureComplete(null);
            }

            return;
        }

        bIsLocked = true;
        // The coroutine belongs to caller, so it stops if the caller's object is disabled or
        // destroyed.
        caller.StartCoroutine(CaptureScreenshot(onCaptureComplete));
    }

    public void SendReport()
    {
        var reportType = BugReporter.BugReporterShared.BugReportType.Gameplay;
        // The option text is matched exactly; any other text keeps the Gameplay default.
        switch (dropDown.options[dropDown.value].text) 
        {
            case "Gameplay":
                reportType = BugReporter.BugReporterShared.BugReportType.Gameplay;
                break;
            case "Graphics":
                reportType = BugReporter.BugReporterShared.BugReportType.Graphics;
                break;
            case "Audio":
                reportType = BugReporter.BugReporterShared.BugReportType.Audio;
                break;
            case "Other":
                reportType = BugReporter.BugReporterShared.BugReportType.Other;
                break;
        }
        // Priority is always Major and a fixed version line is prepended; screenShot is null if
        // the capture was refused.
        report = bugReporter.PrepareReport(reportType, BugReporter.BugReporterShared.BugReportPriority.Major, header.text, "Version:1.0 rev.20111" + "\n\n" + description.text, screenShot);
        reportPanel.SetActive(false);
        SetDefault();
    }

    void Update()
    {
        // Sending is possible only when both the header and the description are non-empty.
        if (string.IsNullOrEmpty(header.text) || string.IsNullOrEmpty(description.text))
        {
            sendButton.interactable = false;
        }
        else
        {
            sendButton.interactable = true;
        }

        if (Input.GetKeyDown(KeyCode.F11) && !reportPanel.activeSelf)
        {
            ShowBugReporter();
        }

        if (bugReporter != null)
        {
            // Each notification is forwarded once, and the flag is cleared even when no battle UI
            // exists to show it.
            if (bugReporter.notification == true)
            {
                if(MonoBehaviourSingleton<BattleUIController>.instance != null)
                    MonoBehaviourSingleton<BattleUIController>.instance.pages.general.notificationPanel.AddNotification(ESide.Any, bugReporter.reportResultDescription, Vector2.zero,"Bug");
                
                bugReporter.notification = false;
            }
        }
        
        if (report != null)
        {
            report.ProcessAttachments(Time.deltaTime);

            // Submitted at most once, and only when ready and the reporter is idle; otherwise it
            // waits for a later frame.
            if (!report.bIsSend && report.bIsReadyToSubmit && !bugReporter.IsBusy())
            {
                bugReporter.SendReport(report);
                report.bIsSend = true;
            }
        }
        // The report is destroyed and dropped in the same frame it is sent.
        if (report != null && report.bIsSend)
        {
            report.Destroy();
            report = null;
        }
        // Runs after the F11 check, so a key press opens the panel in the same frame.
        if (makingScreenShot)
        {
            reportPanel.SetActive(true);
            makingScreenShot = false;
        }
    }

    public void CancelReport()
    {
        reportPanel.SetActive(false);
        SetDefault();
    }

    /// <summary>
    /// Shared by send and cancel: clears the form and puts back the speed stored when the panel
    /// opened.
    /// </summary>
    private void SetDefault()
    {
        header.text = string.Empty;
        description.text = string.Empty;
        isActive = false;
        if (BattleLogic.instance != null)
        {
            BattleLogic.instance.GameSpeed = speed;
        }
    }
}
