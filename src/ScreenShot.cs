using System.IO;
using System;
using UnityEngine;

// Simple class to save a screenshot when Ctrl is held and F10, F11 or F12 is pressed.
public class ScreenShot : MonoBehaviour
{
	public static float screenShotTime;

	// Create the folder if it doesn't exist
	static void CreateIfMissing(string path)
	{
		bool folderExists = Directory.Exists (path);
		if (!folderExists)
		{
			Directory.CreateDirectory(path);
		}
	}

	/// <summary>
	/// One level above Application.dataPath.
	/// </summary>
	static string ScreenShotFolder() {
		return string.Format("{0}/../screenshots/", Application.dataPath);
	}

	static string ScreenShotName() {
		return string.Format("{0}screen_{1}.png", 
			ScreenShotFolder(), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
	}

	/// <summary>
	/// Holding left Ctrl, F10, F11 or F12 captures at 1, 2 or 4 times screen resolution; if several
	/// are pressed in one frame the last test wins. screenShotTime holds this frame's cost.
	/// </summary>
	public void Update() {
		float startTime = Time.realtimeSinceStartup;

		if (Input.GetKey(KeyCode.LeftControl)) {
			int scale = 0;
			if (Input.GetKeyDown(KeyCode.F10)) {
				scale = 1;
			}

			if (Input.GetKeyDown(KeyCode.F11)) {
				scale = 2;
			}

			if (Input.GetKeyDown(KeyCode.F12)) {
				scale = 4;
			}

			if (scale > 0) {
				CreateIfMissing(ScreenShotFolder());
				Application.CaptureScreenshot(ScreenShotName(), scale);
			}
		}

		screenShotTime = Time.realtimeSinceStartup - startTime;
	}
}
