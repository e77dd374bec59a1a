/*
 * Starts a server process from the built JiraServer.dll on a free loopback port with a fresh temp
 * folder, and exposes its base Link and that Folder; Dispose kills the process and waits for it to
 * end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>Runs the Jira server stand-in (stubs/JiraServer) on a free port of 127.0.0.1 for one test.</summary>
public sealed class JiraStandIn : IDisposable
{
	readonly Process process;
	public readonly string Link;
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "jira-" + Guid.NewGuid().ToString("N"));

	public JiraStandIn()
	{
		// Binding port 0 makes the system pick a free port, which is read back and released for
		// the child process.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// Takes the name of the folder above the test output folder, e.g. "/r/bin/Debug/x/" trims
		// to "/r/bin/Debug/x" and gives "Debug".
		string config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\')));
		string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/JiraServer/bin", config, "net10.0/JiraServer.dll"));
		process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{Folder}\"") { RedirectStandardOutput = true, UseShellExecute = false });
		// The constructor returns only after the child writes its first output line.
		process.StandardOutput.ReadLine();
		Link = $"http://127.0.0.1:{port}/";
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}
