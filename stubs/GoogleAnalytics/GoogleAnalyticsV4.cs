// Stand-in for the Google Analytics plugin's GoogleAnalyticsV4 component. Nothing is sent: each hit is written to
// the log.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public string bundleVersion;

	public void LogScreen(string title)
	{
		Debug.Log("[GA " + bundleVersion + "] screen " + title);
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Debug.Log("[GA " + bundleVersion + "] event " + eventCategory + " / " + eventAction + " / " + eventLabel + " = " + value);
	}
}
