/*
 * Runs the Windows tracert command on a background thread and passes its exit code and full text
 * output to subscribers of TracertDataReceived. The event fires on that worker thread, not the
 * caller's.
 */
using System;
using System.Threading;
using System.Diagnostics;

using UnityDebug = UnityEngine.Debug;

public class Tracert
{
	public event Action<int, string> TracertDataReceived;
	
	/// <summary>
	/// Returns at once; the result arrives later through ResultCallback.
	/// </summary>
	public void GetData(string ip)
	{
		UnityDebug.Log("Start tracert: " + ip);
		var tracertData = new TracertData(ip, ResultCallback);
		var thread = new Thread(tracertData.CollectNetworkData);
		thread.Start();
	}
    
	public void ResultCallback(int result, string data)
	{
		if (TracertDataReceived != null)
		{
			TracertDataReceived(result, data);
		}
	}
		
	class TracertData
	{
		TracertCallback callback;
		string ip;
	
		public TracertData(string ip,TracertCallback callbackDelegate)
		{
			this.ip = ip;
			callback = callbackDelegate;
		}
		
		public void CollectNetworkData()
		{
			try
			{
				// Names that are not valid host names or IP addresses end the thread without any
				// callback.
				if (Uri.CheckHostName(ip) == UriHostNameType.Unknown)
					return;

				var process = new Process();
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.CreateNoWindow=true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.FileName = "tracert.exe"; 
				process.StartInfo.Arguments = ip;
				process.EnableRaisingEvents = true;
				process.Start();
				// All output is read before waiting for exit, so the process cannot block on a
				// full output pipe.
				var data = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				var result = process.ExitCode;

				// Any exception is swallowed, so a failed run also ends without a callback.
				if(callback!=null)
					callback(result, data);
			}
			catch
			{
			}
		}
	}
}
