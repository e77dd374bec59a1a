// The start: plays Unity's part and no more. It points the data folders at a folder, creates the first scene's
// object (the Preloader component), runs frames and ends when the game quits or after a frame limit.
// Usage: Host [dataFolder] [frameLimit]
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		Application.dataFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "data");
		int frameLimit = args.Length > 1 ? int.Parse(args[1]) : 36000;

		new GameObject("Preloader").AddComponent<Preloader>();
		int frames = 0;
		while (!Application.isQuitting && frames < frameLimit)
		{
			FrameLoop.Step();
			frames++;
		}
		Console.WriteLine(Application.isQuitting ? "The game quit after " + frames + " frames." : "Stopped at the frame limit of " + frameLimit + ".");
		return 0;
	}
}
