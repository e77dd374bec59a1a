using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;
using BugReporter.BugReporterShared;
using UnityEngine;
using Xunit;

public class BugReporterTests : EngineTest
{
	static (bool ok, string key) Send(Reporter reporter, BaseBugReport report, bool silent)
	{
		bool? result = null;
		string key = null;
		reporter.OnComplete = (ok, k) => { key = k; result = ok; };
		reporter.Send(report, silent);
		for (int i = 0; i < 200 && result == null; i++)
		{
			Thread.Sleep(50);
		}
		Assert.False(reporter.IsBusy());
		return (result == true, key);
	}

	static BaseBugReport Report(string name)
	{
		BaseBugReport report = new BaseBugReport { ReportName = name, Description = "Units stop at the bridge", BugType = "Gameplay", BugPriority = "Major", Attachments = new List<ReportAttachments>() };
		report.AddAttachment(Encoding.UTF8.GetBytes("log line"), "output.log", ".log");
		return report;
	}

	[Fact]
	public void FilesSilentReportsOnTheSilentProjectWithTheirAttachments()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			Reporter reporter = new Reporter();
			reporter.Init(jira.Link, "BUG", "SILENT", "user", "secret");

			(bool ok, string key) = Send(reporter, Report("Crash"), true);
			Assert.True(ok);
			Assert.Equal("SILENT-1", key);
			Assert.Equal("log line", File.ReadAllText(Path.Combine(jira.Folder, "SILENT-1", "output.log")));
		}
	}

	[Fact]
	public void ThePlayerFilesAReportFromThePanelWithTheZippedPlayerData()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			Config.gameSettings = GameSettings.Load();
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "output.log"), "units stuck");
			UnityBugReporter prefab = Resources.Load<GameObject>("GUI/Prefabs/BugReporter").GetComponent<UnityBugReporter>();
			Set(prefab, "jiraLink", jira.Link);
			Set(prefab, "defaultReportProjectKey", "BUG");
			BugReporterUI.Init();
			BugReporterUI ui = BugReporterUI.instance;

			Input.SetKey(KeyCode.F11, true);
			Frames(2);
			Assert.True(ui.reportPanel.activeSelf);
			ui.header.text = "Stuck units";
			ui.description.text = "Units stop at the bridge";
			Frames(1);
			Assert.True(ui.sendButton.interactable);
			ui.SendReport();
			Assert.False(ui.reportPanel.activeSelf);

			UnityBugReporter bugReporter = ui.GetComponent<UnityBugReporter>();
			for (int i = 0; i < 200 && bugReporter.reportResultDescription == null; i++)
			{
				Frames(1);
				Thread.Sleep(50);
			}
			Frames(1);
			Assert.Equal("Bug report sent: BUG-1", bugReporter.reportResultDescription);
			Assert.False(bugReporter.notification);
			using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(jira.Folder, "BUG-1", "playerData.zip")))
			using (StreamReader log = new StreamReader(zip.GetEntry("output.log").Open()))
			{
				Assert.Equal("units stuck", log.ReadToEnd());
			}
		}
	}

	static void Set(object target, string field, string value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}

	[Fact]
	public void ReportsFailureWhenTheServerRefusesTheIssue()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			Reporter reporter = new Reporter();
			reporter.Init(jira.Link, "BUG", "SILENT", "user", "secret");
			Assert.False(Send(reporter, Report(""), false).ok);
		}
	}
}
