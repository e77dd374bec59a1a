using System;
using System.Diagnostics;
using System.IO;

/// <summary>Runs the Jira server stand-in (stubs/JiraServer) for one test, as the README says: on 127.0.0.1, at the port
/// that the bug reporter prefab's link names.</summary>
public sealed class JiraStandIn : IDisposable
{
	readonly Process process;
	public readonly string Link;
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "jira-" + Guid.NewGuid().ToString("N"));

	public JiraStandIn()
	{
		const int port = 8711;
		string config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\')));
		string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/JiraServer/bin", config, "net10.0/JiraServer.dll"));
		process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{Folder}\"") { RedirectStandardOutput = true, UseShellExecute = false });
		process.StandardOutput.ReadLine();
		Link = $"http://127.0.0.1:{port}/";
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}
