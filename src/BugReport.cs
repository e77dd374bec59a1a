/*
 * Gathers bug-report attachments over several frames. Init copies the Unity output log into the
 * log folder and starts a DxDiag dump. ProcessAttachments is then called each frame with the
 * elapsed time. It leaves bIsReadyToSubmit true only once all queued screenshots are encoded and
 * attached, DxDiag has finished, and the persistent data folder has been zipped and the zip
 * attached. Destroy deletes the zip afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using BugReporter.BugReporterShared;
using BugReporter.BugReporterShared.Jira;
using UnityEngine;

#pragma warning disable 0618   

public class BugReport : BaseBugReport
{
	List<JPGEncoder> jpgScreenshots;

	bool bWaitForDxDiag;

	public BugReport()
	{
		jpgScreenshots = new List<JPGEncoder>();
		Attachments = new List<ReportAttachments>();
	}

	public void AddScreenshot(Texture2D screenShot)
	{
		// Encodes at quality 50; the result is collected in ProcessAttachments once the encoder
		// reports isDone.
		jpgScreenshots.Add(new JPGEncoder(screenShot, 50.0f));
	}

	public override void Init()
	{
		string cachedLogPath = Application.dataPath + "/output_log.txt";
		if (File.Exists(cachedLogPath)) {
			try {
				// Copy failures are ignored, so a locked or missing log does not stop the report.
				File.Copy(cachedLogPath, DebugPaths.logFolder + "/unity_output.log", true);
			} catch {
            
			}
		}

		// DxDiag
		string dxDiagDirectory = Path.GetDirectoryName(DebugPaths.dxDiagFileLocation);
		if (dxDiagDirectory != null) {
			if (!Directory.Exists(dxDiagDirectory)) {
				Directory.CreateDirectory(dxDiagDirectory);
			}
			// The result of GetDxDiag decides whether ProcessAttachments must wait on
			// DxDiag.Update.
			bWaitForDxDiag = DxDiag.GetDxDiag(DebugPaths.dxDiagFileLocation);
		} else {
			bWaitForDxDiag = false;
		}
	}

	public override void ProcessAttachments(float deltaTime)
	{
		bIsReadyToSubmit = true;

		for (int i = 0; i < jpgScreenshots.Count; i++) {
			// Ready only if every screenshot has finished encoding; with none queued, this stays
			// true.
			bIsReadyToSubmit &= jpgScreenshots[i].isDone;
		}

		if (bIsReadyToSubmit) {
			for (int i = 0; i < jpgScreenshots.Count; i++) {
				ReportAttachments newAttachment = new ReportAttachments();
				newAttachment.Bytes = jpgScreenshots[i].GetBytes();
				newAttachment.Type = ".jpg";
				newAttachment.Name = Guid.NewGuid() + newAttachment.Type;
				Attachments.Add(newAttachment);
			}
			// Clearing the list keeps the images from being attached again on later calls.
			jpgScreenshots.Clear();
		}

		if (bWaitForDxDiag) {
			bIsReadyToSubmit &= DxDiag.Update(deltaTime, out bWaitForDxDiag);
		}
		if (bIsReadyToSubmit) {
			// The zip is started only once; waitForZip stays set while Zip.IsDone is polled.
			if (!waitForZip) {
				waitForZip = Zip.ZipDirectory(DebugPaths.zipLogFile, Application.persistentDataPath);
			}
            
			if (waitForZip && !zipAdded) {
				bool bDone = Zip.IsDone();

				bIsReadyToSubmit &= bDone;

				// If the zip finished but no file exists, nothing is attached and zipAdded stays
				// false, so the check repeats on each call.
				if (bDone && File.Exists(DebugPaths.zipLogFile)) {
					// Add Newly create Zip as an attachment
					ReportAttachments newZip = new ReportAttachments();
					newZip.Bytes = ReportAttachments.FileToByteArray(DebugPaths.zipLogFile);
					newZip.Type = ".zip";
					newZip.Name = Path.GetFileName(DebugPaths.zipLogFile);
					Attachments.Add(newZip);
					zipAdded = true;
				}
			}
		}
	}

	public override void Destroy()
	{
		try {
			File.Delete(DebugPaths.zipLogFile);
		} catch {
            
		}
	}

	void CopyFileToDir(string filePath, string directoryPath)
	{
		string fileName = Path.GetFileName(filePath);
		String outputFile = Path.Combine(directoryPath, fileName);
		File.Copy(filePath, outputFile, true);
	}
}
