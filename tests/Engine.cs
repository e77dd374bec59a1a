using System;
using System.IO;
using UnityEngine;

/// <summary>A fresh engine world for each test: empty scenes, time at zero, a data folder of its own, and the log
/// kept in <see cref="log"/>; the Resources root is back to the project's own after the test, and a battle still on is
/// left for the main menu.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	protected readonly StringWriter log = new StringWriter();
	readonly TextWriter console = Debug.logWriter;

	protected EngineTest()
	{
		FrameLoop.Reset();
		Application.ResetQuit();
		Application.dataFolder = dataFolder;
		Debug.logWriter = log;
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			FrameLoop.Step();
		}
	}

	/// <summary>Runs frames of a quarter second (at a battle's speed of 5, five game seconds each) until the
	/// condition holds, at most the given count.</summary>
	protected static void RunUntil(Func<bool> done, int frames)
	{
		for (int i = 0; i < frames && !done(); i++)
		{
			FrameLoop.Step(0.25f);
		}
	}

	public virtual void Dispose()
	{
		// A battle still on is left as the game leaves it, so that its managers are gone before the next test starts one.
		if (BattleUIController.instance != null)
		{
			LevelManager.LoadMainMenu();
			for (int i = 0; i < 600 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "MainMenu"; i++)
			{
				FrameLoop.Step();
			}
		}
		Debug.logWriter = console;
		Resources.root = null;
		FrameLoop.Reset();
		try
		{
			Directory.Delete(dataFolder, true);
		}
		catch (IOException)
		{
		}
	}
}
