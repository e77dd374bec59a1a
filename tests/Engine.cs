using System;
using System.IO;
using UnityEngine;

/// <summary>A fresh engine world for each test: empty scenes, time at zero and a data folder of its own.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		FrameLoop.Reset();
		Application.ResetQuit();
		Application.dataFolder = dataFolder;
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			FrameLoop.Step();
		}
	}

	public virtual void Dispose()
	{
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
