/*
 * Drives the bug reporter end to end: directly through Reporter against a JiraStandIn, and through
 * the in-game panel opened with F11. Reporter.Send runs in the background and reports back through
 * OnComplete, so the helpers poll with short sleeps until a result arrives. The UI tests click and
 * type into the panel, then read what JiraStandIn wrote under its Folder, one subfolder per issue
 * key. Other tests check that the panel pauses the battle, that an empty summary is refused, and
 * that Ctrl+F12 writes a screenshot.
 */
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
using UnityEngine.UI;
using Xunit;

public class BugReporterTests : EngineTest
{
	/// <summary>
	/// Hooks OnComplete before Send so an early completion is not missed, then polls 200 times at
	/// 50 ms (about ten seconds). If nothing arrives, result stays null and ok comes back false.
	/// </summary>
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
		// Every report carries one small log attachment, so each test also checks that attachments
		// travel with the issue.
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
			// The second project key takes silent reports, so the first silent issue is keyed
			// SILENT-1 rather than BUG-1.
			reporter.Init(jira.Link, "BUG", "SILENT", "user", "secret");

			(bool ok, string key) = Send(reporter, Report("Crash"), true);
			Assert.True(ok);
			Assert.Equal("SILENT-1", key);
			Assert.Equal("log line", File.ReadAllText(Path.Combine(jira.Folder, "SILENT-1", "output.log")));
		}
	}

	/// <summary>F11 opens the panel over the screen shown; the summary and description are clicked into and typed.</summary>
	static BugReporterUI Open(string summary)
	{
		BugReporterUI ui = BugReporterUI.instance;
		CampaignStartTests.Press(KeyCode.F11);
		Assert.True(ui.reportPanel.activeSelf);
		Type(ui.header, summary);
		Type(ui.description, "Units stop at the bridge");
		return ui;
	}

	/// <summary>Clicks into the field, which takes the selection and the focus, and types the text.</summary>
	internal static void Type(InputField field, string text)
	{
		Scenes.Click(field);
		Assert.Same(field.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
		Assert.True(field.isFocused);
		field.text = text;
	}

	static void Click(string part)
	{
		Scenes.Click(BugReporterUI.instance.reportPanel.transform.Find(part));
	}

	[Fact]
	public void ThePlayerFilesAReportWithThePlayerDataAndAScreenshot()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "output.log"), "units stuck");
			UnityBugReporter prefab = Resources.Load<GameObject>("GUI/Prefabs/BugReporter").GetComponent<UnityBugReporter>();
			// The prefab's private link is changed before the boot, so the reporter created from
			// the prefab with the main menu points at JiraStandIn.
			typeof(UnityBugReporter).GetField("jiraLink", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab, jira.Link);
			Scenes.BootToMainMenu();
			BugReporterUI ui = Open("Stuck units");
			// The type's list opens under it; a click on an item picks it and closes the list.
			Click("Type");
			Click("Type/Dropdown List/Viewport/Content/Item 1: Graphics");
			Assert.Equal(1, ui.dropDown.value);
			Assert.Equal("Graphics", ui.dropDown.captionText.text);
			Frames(1);
			Assert.Null(ui.reportPanel.transform.Find("Type/Dropdown List"));
			Click("Send");
			Assert.False(ui.reportPanel.activeSelf);

			UnityBugReporter bugReporter = ui.GetComponent<UnityBugReporter>();
			// Each try advances one frame and waits 50 ms, up to 200 tries, until the reporter
			// sets its result text.
			for (int i = 0; i < 200 && bugReporter.reportResultDescription == null; i++)
			{
				Frames(1);
				Thread.Sleep(50);
			}
			Assert.Equal("Bug report sent: BUG-1", bugReporter.reportResultDescription);
			// The player's files arrive zipped as playerData.zip; the output.log written above
			// must be inside it unchanged.
			using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(jira.Folder, "BUG-1", "playerData.zip")))
			using (StreamReader log = new StreamReader(zip.GetEntry("output.log").Open()))
			{
				Assert.Equal("units stuck", log.ReadToEnd());
			}
			// Exactly one .jpg is attached; its first and last bytes are checked against JPEG's
			// start and end markers.
			byte[] jpeg = File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(jira.Folder, "BUG-1"), "*.jpg")));
			Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF }, jpeg.Take(3));
			Assert.Equal(new byte[] { 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 2));
		}
	}

	[Fact]
	public void SendWithAnEmptySummaryIsRefused()
	{
		Scenes.BootToMainMenu();
		// With an empty summary, Send keeps the panel open and the typed description stays.
		BugReporterUI ui = Open("");
		Click("Send");
		Assert.True(ui.reportPanel.activeSelf);
		Assert.Equal("Units stop at the bridge", ui.description.text);
	}

	[Fact]
	public void CancelClosesThePanelOverTheBattleWhichGoesOnAtItsSpeed()
	{
		BattleRunTests.StartShiloh();
		Frames(30);
		float speed = BattleLogic.instance.GameSpeed;
		// The panel lies over the battle's flags and takes the clicks; the battle waits while it is open.
		BugReporterUI ui = Open("Stuck units");
		// Speed is read before opening, because the open panel sets it to 0; Cancel must restore
		// the earlier value.
		Assert.Equal(0f, BattleLogic.instance.GameSpeed);
		Click("Cancel");
		Assert.False(ui.reportPanel.activeSelf);
		Assert.Equal("", ui.header.text);
		Assert.Equal(speed, BattleLogic.instance.GameSpeed);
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
		// The 8-byte PNG signature, the chunk's 4-byte length and its 4-byte type put the width at
		// byte 16 and the height at byte 20, both big-endian. Both must be four times the screen's
		// size.
		Assert.Equal((Screen.width * 4, Screen.height * 4), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
	}

	[Fact]
	public void ReportsFailureWhenTheServerRefusesTheIssue()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			Reporter reporter = new Reporter();
			reporter.Init(jira.Link, "BUG", "SILENT", "user", "secret");
			// A report with an empty name is refused by JiraStandIn, so OnComplete reports
			// failure.
			Assert.False(Send(reporter, Report(""), false).ok);
		}
	}
}
