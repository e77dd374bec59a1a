using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using BugReporter.BugReporterShared;
using Xunit;

public class BugReporterTests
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
	public void FilesTheReportOnTheSilentOrDefaultProjectWithItsAttachments()
	{
		using (JiraStandIn jira = new JiraStandIn())
		{
			Reporter reporter = new Reporter();
			reporter.Init(jira.Link, "BUG", "SILENT", "user", "secret");

			(bool ok, string key) = Send(reporter, Report("Stuck units"), false);
			Assert.True(ok);
			Assert.Equal("BUG-1", key);
			Assert.Equal("log line", File.ReadAllText(Path.Combine(jira.Folder, "BUG-1", "output.log")));

			Assert.Equal("SILENT-1", Send(reporter, Report("Crash"), true).key);
		}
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
