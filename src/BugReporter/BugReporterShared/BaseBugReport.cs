/*
 * Holds the fields of a bug report and its attachment list. Init, ProcessAttachments and Destroy
 * are virtual and empty here, for a subclass to override. Attachments is not created here, so it
 * must be assigned before either AddAttachment is called.
 */
using System.Collections.Generic;
using System.IO;

namespace BugReporter.BugReporterShared
{
	public class BaseBugReport
	{
		public bool bIsReadyToSubmit;

		public GeneralReportType ReportType;
		public string ReportName;
		public string Description;
		public string Username;

		public string BugType;
		public string BugPriority;

		public bool bIsSend;

		protected bool waitForZip;
		protected bool zipAdded;

		public string IssueKey;

		public List<ReportAttachments> Attachments;

		public void AddAttachment(string filePath)
		{
			ReportAttachments attachment = new ReportAttachments();
			// Reads the whole file into memory. Type keeps the leading dot, as Path.GetExtension
			// returns it, for example ".txt".
			attachment.Bytes = ReportAttachments.FileToByteArray(filePath);
			attachment.Name = Path.GetFileName(filePath);
			attachment.Type = Path.GetExtension(filePath);
			Attachments.Add(attachment);
		}

		public void AddAttachment(byte[] bytes, string fileName, string extension)
		{
			ReportAttachments attachment = new ReportAttachments();
			attachment.Bytes = bytes;
			attachment.Name = fileName;
			attachment.Type = extension;
			Attachments.Add(attachment);
		}

		public virtual void Init()
		{
		}

		public virtual void ProcessAttachments(float deltaTime)
		{
		}

		public virtual void Destroy()
		{
		}
	}
}
