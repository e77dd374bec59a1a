using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using BugReporter.BugReporterShared;
using UnityEngine;
using UnityEngine.EventSystems;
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

	/// <summary>Behind the licence gate: the GameLoader scene boots to the main menu.</summary>
	static BugReporterUI Boot()
	{
		Scenes.Boot();
		Frames(5);
		return BugReporterUI.instance;
	}

	/// <summary>F11 opens the panel; the summary and description are typed.</summary>
	static BugReporterUI Open(string summary)
	{
		BugReporterUI ui = Boot();
		Input.SetKey(KeyCode.F11, true);
		Frames(2);
		Assert.True(ui.reportPanel.activeSelf);
		ui.header.text = summary;
		ui.description.text = "Units stop at the bridge";
		Frames(1);
		return ui;
	}

	static void Click(string button)
	{
		GameObject target = BugReporterUI.instance.reportPanel.transform.Find(button).gameObject;
		ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
	}

	[Fact]
	public void ThePlayerFilesAReportWithThePlayerDataAndAScreenshot()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "output.log"), "units stuck");
			UnityBugReporter prefab = Resources.Load<GameObject>("GUI/Prefabs/BugReporter").GetComponent<UnityBugReporter>();
			typeof(UnityBugReporter).GetField("jiraLink", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab, jira.Link);
			BugReporterUI ui = Open("Stuck units");
			ui.dropDown.value = 1;
			Click("Send");
			Assert.False(ui.reportPanel.activeSelf);

			UnityBugReporter bugReporter = ui.GetComponent<UnityBugReporter>();
			for (int i = 0; i < 200 && bugReporter.reportResultDescription == null; i++)
			{
				Frames(1);
				Thread.Sleep(50);
			}
			Assert.Equal("Bug report sent: BUG-1", bugReporter.reportResultDescription);
			using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(jira.Folder, "BUG-1", "playerData.zip")))
			using (StreamReader log = new StreamReader(zip.GetEntry("output.log").Open()))
			{
				Assert.Equal("units stuck", log.ReadToEnd());
			}
			byte[] jpeg = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(jira.Folder, "BUG-1"), "*.jpg")));
			Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg.Take(3));
			Assert.Equal(new byte[] { 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 2));
		}
	}

	[Fact]
	public void SendWithAnEmptySummaryIsRefused()
	{
		BugReporterUI ui = Open("");
		Click("Send");
		Assert.True(ui.reportPanel.activeSelf);
		Assert.Equal("Units stop at the bridge", ui.description.text);
	}

	[Fact]
	public void CancelClosesThePanel()
	{
		BugReporterUI ui = Open("Stuck units");
		Click("Cancel");
		Assert.False(ui.reportPanel.activeSelf);
		Assert.Equal("", ui.header.text);
	}

	[Fact]
	public void CtrlF12LeavesAScreenshotOfFourTimesTheScreen()
	{
		CampTests.ToOwnBattleCamp();
		Assert.True(UnityEngine.Object.FindObjectOfType<ScreenShot>());
		Input.SetKey(KeyCode.LeftControl, true);
		Input.SetKey(KeyCode.F12, true);
		Frames(1);

		// A PNG's width and height stand at the start of its header chunk.
		byte[] png = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(Application.dataPath, "..", "screenshots"), "*.png")));
		Assert.Equal((Screen.width * 4, Screen.height * 4), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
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
