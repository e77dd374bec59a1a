using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameLoaderTests : EngineTest
{
	[Fact]
	public void BootsToTheMainMenuWithTheDefaultOptions()
	{
		SceneManager.LoadScene("GameLoader");
		Frames(1);
		new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
		new GameObject("GameLoader").AddComponent<GameLoader>();
		Frames(5);

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Contains("Loading <color=yellow>MainMenu</color>", log.ToString());
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		Assert.Equal(0.6f, SoundController.musicLevel);
		Assert.Equal(Application.persistentDataPath + "/Save/", RuntimeVars.savedGameFolder);
		Assert.True(GlobalSoundManager.instance);
		Assert.True(BugReporterUI.instance);
		Assert.Contains("INFO Loading game version", File.ReadAllText(LordaTorLogger.fileName));
	}
}
