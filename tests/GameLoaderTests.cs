/*
 * Boots the game and, five frames later, checks the menu scene, the default music volume in both
 * options and sound, the save folder, the global singletons and the logged version line. The menu
 * then runs 600 frames with the pointer at 400, 300 and must log no exception or error.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameLoaderTests : EngineTest
{
	[Fact]
	public void BootsToTheMainMenuWithTheDefaultOptionsAndTheMenuRunsTenSecondsWithoutAnError()
	{
		Scenes.Boot();
		Frames(5);

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Contains("Loading <color=yellow>MainMenu</color>", log.ToString());
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		Assert.Equal(0.6f, SoundController.musicLevel);
		Assert.Equal(Application.persistentDataPath + "/Save/", RuntimeVars.savedGameFolder);
		Assert.True(GlobalSoundManager.instance);
		Assert.True(BugReporterUI.instance);
		Assert.Contains("INFO Loading game version", File.ReadAllText(LordaTorLogger.fileName));

		Input.SetMousePosition(new Vector3(400, 300, 0));
		Frames(600);
		Assert.True(MainMenuUIController.instance.rightPanel.contentGO.activeInHierarchy);
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.DoesNotContain("Error", log.ToString());
	}
}
