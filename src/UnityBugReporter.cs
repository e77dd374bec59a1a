using System;
using BugReporter.BugReporterShared;
using UnityEngine;

/// <summary>
/// Component of the bug reporter prefab. It fills reports and files them on the Jira server set
/// on it; the outcome comes back through notification and reportResultDescription.
/// </summary>
public class UnityBugReporter : MonoBehaviour
{
    /// <summary>
    /// Jira base address, ending with "/"; empty files nothing.
    /// </summary>
    [SerializeField] private string jiraLink = string.Empty;
    [SerializeField] private string defaultReportProjectKey;
    [SerializeField] private string silentReportProjectKey;
    [SerializeField] private string userName;
    [SerializeField] private string password;

    [NonSerialized] public bool notification;
    [NonSerialized] public string reportResultDescription;

    private Reporter reporter;

    public void Init()
    {
        reporter = new Reporter();
        reporter.Init(jiraLink, defaultReportProjectKey, silentReportProjectKey, userName, password);
        reporter.OnComplete += OnReportComplete;
    }

    public bool IsBusy()
    {
        return reporter != null && reporter.IsBusy();
    }

    public BugReport PrepareReport(BugReportType type, BugReportPriority priority, string name, string description, Texture2D screenShot)
    {
        var report = new BugReport();
        report.ReportType = GeneralReportType.ClientReport;
        report.ReportName = name;
        report.Description = description;
        report.Username = userName;
        report.BugType = type.ToString();
        report.BugPriority = priority.ToString();
        if (screenShot != null)
        {
            report.AddScreenshot(screenShot);
        }
        report.Init();
        return report;
    }

    public void SendReport(BaseBugReport report)
    {
        reporter.Send(report, report.ReportType == GeneralReportType.ClientSilent);
    }

    /// <summary>
    /// May run on a worker thread, so it only sets the fields that BugReporterUI reads in Update.
    /// </summary>
    private void OnReportComplete(bool result, string issueKey)
    {
        reportResultDescription = result ? "Bug report sent: " + issueKey : "Bug report could not be sent.";
        notification = true;
    }

    void OnDestroy()
    {
        if (reporter != null)
        {
            reporter.OnDestroy();
        }
    }
}
