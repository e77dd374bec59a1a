/*
 * Tests the options screen against the two files Config names, which the constructor points into
 * persistentDataPath. Each test changes the screen or writes a file by hand, then calls Start,
 * which clears the static options and controls and runs both Init calls so the asserts see what a
 * new launch loads from the files. OpenScreen reaches the screen from the main menu, and sliders
 * are set by clicking a point along them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UI.Shared.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>The options screen of the main menu; options and controls kept in the files Config names.</summary>
public class OptionsTests : EngineTest
{
	public OptionsTests()
	{
		Config.OPTIONS_FILE = Application.persistentDataPath + "/ioptions.bin";
		Config.CURRENT_CONTROLS_FILE = Application.persistentDataPath + "/controls.bin";
		// Each test starts and ends at 1920 x 1080 full screen, since the window toggle and
		// resolution choice change the screen.
		Screen.SetResolution(1920, 1080, true);
	}

	public override void Dispose()
	{
		Screen.SetResolution(1920, 1080, true);
		base.Dispose();
	}

	/// <summary>A new start: the statics forgotten, then loaded as GameLoader loads them.</summary>
	static void Start()
	{
		// Both statics are reset so Init has to rebuild them from the files or their defaults.
		SavedConfigManager.currentOptions = default;
		UserControlsController.currentConfig = null;
		UserControlsController.Init();
		SavedConfigManager.Init();
	}

	/// <summary>Boots to the main menu and clicks its Options button.</summary>
	static RootController OpenScreen()
	{
		MainMenuUIController menu = Scenes.BootToMainMenu();
		Scenes.Click(menu.rightPanel.contentGO.transform.Find("Options"));
		return menu.pages.options.GetComponentInChildren<RootController>();
	}

	/// <summary>Clicks the slider at the fraction of its width from its left end.</summary>
	static void Click(Slider slider, float fraction)
	{
		Scenes.Click(Scenes.Point(slider, fraction));
	}

	[Fact]
	public void AppliedOptionsComeBackAtTheNextStart()
	{
		RootController screen = OpenScreen();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		// The defaults come without any options file; none is written before something is applied.
		Assert.False(File.Exists(Config.OPTIONS_FILE));
		var sound = screen.GetComponentInChildren<UI.Shared.Options.Sound>();
		Assert.Equal(0.6f, Scenes.Field<Slider>(sound, "music").value);
		// Apply stays disabled while nothing differs from the kept options.
		Assert.False(Scenes.Field<Button>(screen, "applyButton").interactable);

		// Clicks at 0.25 and 0.75 along the sliders set music to 0.25 and sfx to 0.75, the levels
		// read after Apply.
		Click(Scenes.Field<Slider>(sound, "music"), 0.25f);
		Click(Scenes.Field<Slider>(sound, "sfx"), 0.75f);
		Video video = screen.GetComponentInChildren<Video>();
		// The resolution's list shows the modes from 1366 x 768 up.
		Dropdown resolution = Scenes.Field<Dropdown>(video, "resolution");
		Scenes.Click(resolution);
		Toggle[] modes = resolution.GetComponentsInChildren<Toggle>();
		// At 1920 x 1080 the list holds three modes with the last, the current one, ticked; index
		// 1 is 1600 x 900.
		Assert.Equal(new[] { false, false, true }, modes.Select(mode => mode.isOn));
		Scenes.Click(modes[1]);
		Assert.Equal("1600 x 900", resolution.captionText.text);
		// Choosing a mode closes the list, so no toggles remain under the dropdown.
		Assert.Empty(resolution.GetComponentsInChildren<Toggle>());
		Scenes.Click(Scenes.Field<Toggle>(video, "windowToggle"));
		Assert.True(Scenes.Field<Button>(screen, "applyButton").interactable);
		Scenes.Click(Scenes.Field<Button>(screen, "applyButton"));
		// Apply sets the sound levels and the windowed mode together and disables itself again.
		Assert.False(Scenes.Field<Button>(screen, "applyButton").interactable);
		Assert.Equal(0.25f, SoundController.musicLevel);
		Assert.Equal(0.75f, SoundController.volumeLevel);
		Assert.False(Screen.fullScreen);
		int width = Screen.width;

		// Quality is moved to 5 first, so the level 2 read after Start shows the loader set it
		// from the kept options.
		QualitySettings.SetQualityLevel(5);
		Application.dataFolder = dataFolder;
		Start();
		// The applied width and windowed state hold through the new start.
		Assert.Equal((width, false), (Screen.width, Screen.fullScreen));
		OptionsData options = SavedConfigManager.currentOptions;
		Assert.Equal(0.25f, options.musicVolume);
		Assert.Equal(0.75f, options.soundVolume);
		// Options never touched on the screen load with their defaults: LOSTime 20, 500 dead
		// soldiers and unit shadows on.
		Assert.Equal(20f, options.LOSTime);
		Assert.Equal(500, options.deadSoldiersCount);
		Assert.True(options.unitShadows);
		Assert.Equal(2, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void ReboundKeyIsKeptAndTakenFromTheActionThatHadIt()
	{
		RootController screen = OpenScreen();
		Controls controls = screen.GetComponentInChildren<Controls>();
		HotKeyElement[] actions = controls.GetComponentsInChildren<HotKeyElement>(true);
		// The controls page lists 19 actions, all bound and no key used twice.
		Assert.Equal(19, actions.Length);
		Assert.DoesNotContain(actions, action => action.Key == KeyCode.None);
		Assert.Equal(actions.Length, actions.Select(action => action.Key).Distinct().Count());
		HotKeyElement halt = Scenes.Field<HotKeyElement>(controls, "haltButton");
		Scenes.Click(halt);
		// Halt waits for a key after its click, so holding Space for one frame binds it; play,
		// which had Space, is left with KeyCode.None.
		Input.SetKey(KeyCode.Space, true);
		Frames(1);
		Assert.Equal(KeyCode.Space, halt.Key);
		Assert.Equal(KeyCode.None, Scenes.Field<HotKeyElement>(controls, "playButton").Key);
		Scenes.Click(Scenes.Field<Button>(screen, "applyButton"));
		// Default shows the default keys, to be applied; Reload shows the kept ones again.
		Scenes.Click(screen.transform.Find("OnDefaultClick"));
		Assert.Equal(KeyCode.H, halt.Key);
		Assert.True(Scenes.Field<Button>(screen, "applyButton").interactable);
		Scenes.Click(screen.transform.Find("OnReloadClick"));
		Assert.Equal(KeyCode.Space, halt.Key);
		Assert.False(Scenes.Field<Button>(screen, "applyButton").interactable);

		// The kept file holds Space for halt and None for play, while untouched entries keep their
		// defaults, such as C for charge, the new input scheme and a 0.5 long-press delay.
		Start();
		UserControlsController.UserControlsData keys = UserControlsController.currentConfig;
		Assert.Equal(KeyCode.Space, keys.halt);
		Assert.Equal(KeyCode.None, keys.play);
		Assert.Equal(KeyCode.C, keys.charge);
		Assert.Equal(EInputScheme.New, keys.inputScheme);
		Assert.Equal(0.5f, keys.leftMouseLongPressDelay);
	}

	[Fact]
	public void BackUndoesTheVolumePreviewAndKeepsNothing()
	{
		RootController screen = OpenScreen();
		var sound = screen.GetComponentInChildren<UI.Shared.Options.Sound>();
		Click(Scenes.Field<Slider>(sound, "music"), 0.1f);
		Assert.Equal(0.1f, SoundController.musicLevel);

		// Back resets the music level the slider previewed and leaves the page without writing
		// either file.
		Scenes.Click(screen.transform.Find("OnBackClick"));
		Assert.Equal(0.6f, SoundController.musicLevel);
		Assert.Equal(MainMenuUIController.EPage.None, MainMenuUIController.instance.CurrentPage);
		Assert.False(File.Exists(Config.OPTIONS_FILE));
		Assert.False(File.Exists(Config.CURRENT_CONTROLS_FILE));
	}

	[Fact]
	public void BadOptionsFileGivesDefaultsAndOnlyAForeignOneIsRewritten()
	{
		// The leading 13 is read by BinaryReader as a string length, so the header reads
		// "UGOptions v16", an older header; Start falls back to defaults and rewrites the file
		// under the v17 header.
		File.WriteAllText(Config.OPTIONS_FILE, "\u000dUGOptions v16 and more");
		Start();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		using (var r = new BinaryReader(File.OpenRead(Config.OPTIONS_FILE)))
		{
			Assert.Equal("UGOptions v17", r.ReadString());
		}

		// The first 20 bytes keep the v17 header, 14 bytes with its length prefix, but cut the
		// data short; Start again gives defaults and leaves these bytes as they are.
		byte[] truncated = File.ReadAllBytes(Config.OPTIONS_FILE)[..20];
		File.WriteAllBytes(Config.OPTIONS_FILE, truncated);
		// Setting 0.1 first makes the 0.6 afterwards show the defaults were loaded again.
		SavedConfigManager.currentOptions.musicVolume = 0.1f;
		Start();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		Assert.Equal(truncated, File.ReadAllBytes(Config.OPTIONS_FILE));
	}

	[Fact]
	public void RefusedControlsFilesGiveACopyOfTheDefaults()
	{
		// A copy of the defaults with halt moved to F1, so an accepted file would show F1 instead
		// of H.
		var data = new UserControlsController.UserControlsData(UserControlsController.DefaultData) { halt = KeyCode.F1 };
		// Each tuple differs from the accepted form in one field: the header, the version, or the
		// data version.
		foreach (var (header, version, dataVersion) in new[] { ("Settings", 0, 6), ("Controls", 1, 6), ("Controls", 0, 5) })
		{
			using (var w = new BinaryWriter(File.Create(Config.CURRENT_CONTROLS_FILE)))
			{
				w.Write(header);
				w.Write((ushort)version);
				long start = w.BaseStream.Position;
				data.Write(w);
				// Seeking back overwrites the first two bytes data.Write produced with
				// dataVersion.
				w.BaseStream.Position = start;
				w.Write((ushort)dataVersion);
			}
			Start();
			Assert.Equal(KeyCode.H, UserControlsController.currentConfig.halt);
			// A refused file must give halt its default H, in an object separate from DefaultData
			// itself.
			Assert.NotSame(UserControlsController.DefaultData, UserControlsController.currentConfig);
		}
	}

	[Fact]
	public void VersionFourControlsTakeTheNewerKeysFromTheDefaults()
	{
		// Writes a data version 4 controls file by hand: header, version 0, data version 4, the
		// input scheme, 15 keys, then two delays.
		using (var w = new BinaryWriter(File.Create(Config.CURRENT_CONTROLS_FILE)))
		{
			w.Write("Controls");
			w.Write((ushort)0);
			w.Write((ushort)4);
			w.Write((int)EInputScheme.Old);
			for (int i = 0; i < 15; i++)
			{
				// F1 plus i gives F1 through F15 in order, so the first key, halt, is F1 and the
				// fifteenth, missionInfo, is F15.
				w.Write((int)KeyCode.F1 + i);
			}
			w.Write(0.2f);
			w.Write(0.9f);
		}
		Start();
		UserControlsController.UserControlsData keys = UserControlsController.currentConfig;
		Assert.Equal(EInputScheme.Old, keys.inputScheme);
		Assert.Equal(KeyCode.F1, keys.halt);
		Assert.Equal(KeyCode.F15, keys.missionInfo);
		// Keys this layout lacks, such as up, right and chargeOnRDC, take their default values,
		// while the two written floats land in the double-click and long-press delays.
		Assert.Equal(KeyCode.W, keys.up);
		Assert.Equal(KeyCode.D, keys.right);
		Assert.True(keys.chargeOnRDC);
		Assert.Equal(0.2f, keys.leftMouseDoubleClickDelay);
		Assert.Equal(0.9f, keys.leftMouseLongPressDelay);
	}
}
