using System;
using System.IO;
using System.Reflection;
using UI.Shared.Options;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The options screen built from its own components; options and controls kept in the files Config names.</summary>
public class OptionsTests : EngineTest
{
	public OptionsTests()
	{
		string resources = Path.Combine(dataFolder, "Resources");
		string data = Path.Combine(resources, "Prefabs", "Data");
		Directory.CreateDirectory(Path.Combine(data, "DefaultOptions"));
		File.WriteAllText(Path.Combine(resources, "Localization.json"), "{ \"languages\": [ \"English\" ] }");
		File.WriteAllText(Path.Combine(data, "DefaultOptions", "Default.json"), "{ \"prefab\": { \"components\": [ { \"type\": \"DefaultOptionsBank\", \"fields\": { \"data\": "
			+ "{ \"unitShadows\": true, \"soundVolume\": 0.5, \"musicVolume\": 0.6, \"LOSBrightness\": 0.7, \"LOSTime\": 20, \"deadSoldiersCount\": 500, \"qualityLevel\": 2 } } } ] } }");
		File.WriteAllText(Path.Combine(data, "DefaultControls.json"), "{ \"prefab\": { \"components\": [ { \"type\": \"DefaultControlsBank\", \"fields\": { \"data\": "
			+ "{ \"inputScheme\": \"New\", \"halt\": \"H\", \"play\": \"P\", \"charge\": \"C\", \"up\": \"W\", \"down\": \"S\", \"left\": \"A\", \"right\": \"D\", "
			+ "\"chargeOnRDC\": true, \"leftMouseDoubleClickDelay\": 0.3, \"leftMouseLongPressDelay\": 0.5 } } } ] } }");
		Resources.root = resources;
		Config.OPTIONS_FILE = Application.persistentDataPath + "/ioptions.bin";
		Config.CURRENT_CONTROLS_FILE = Application.persistentDataPath + "/controls.bin";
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
		SavedConfigManager.currentOptions = default;
		UserControlsController.currentConfig = null;
		UserControlsController.Init();
		SavedConfigManager.Init();
	}

	internal static T Field<T>(object target, string name)
	{
		return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	/// <summary>A component whose serialized references to components are filled with new children, as the scene wires them, and its null arrays and events made empty.</summary>
	internal static Component Wire(Type type, Transform parent, int depth)
	{
		var go = new GameObject(type.Name);
		go.AddComponent<RectTransform>().SetParent(parent, false);
		Component c = go.AddComponent(type);
		for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField));
				if (!serialized || f.GetValue(c) != null)
				{
					continue;
				}
				if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType != typeof(Transform) && depth < 3)
				{
					f.SetValue(c, f.FieldType == typeof(RectTransform) ? new GameObject(f.Name).AddComponent<RectTransform>() : Wire(f.FieldType, go.transform, depth + 1));
				}
				else if (f.FieldType.IsArray)
				{
					f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				}
				else if (f.FieldType == typeof(UnityEvent))
				{
					f.SetValue(c, new UnityEvent());
				}
			}
		}
		return c;
	}

	static RootController OpenScreen()
	{
		var scene = new GameObject("Scene");
		scene.SetActive(false);
		Wire(typeof(GlobalSoundManager), scene.transform, 0);
		var screen = (RootController)Wire(typeof(RootController), scene.transform, 0);
		scene.SetActive(true);
		Frames(1);
		return screen;
	}

	[Fact]
	public void AppliedOptionsComeBackAtTheNextStart()
	{
		Start();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		Assert.False(File.Exists(Config.OPTIONS_FILE));
		RootController screen = OpenScreen();
		var sound = screen.GetComponentInChildren<UI.Shared.Options.Sound>();
		Assert.Equal(0.6f, Field<Slider>(sound, "music").value);
		Assert.False(Field<Button>(screen, "applyButton").interactable);

		Field<Slider>(sound, "music").value = 0.25f;
		Field<Slider>(sound, "sfx").value = 0.75f;
		Video video = screen.GetComponentInChildren<Video>();
		Field<Dropdown>(video, "resolution").value = 1;
		Field<Toggle>(video, "windowToggle").isOn = true;
		screen.UpdateChanged();
		Assert.True(Field<Button>(screen, "applyButton").interactable);
		screen.OnApplyClick();
		Assert.False(Field<Button>(screen, "applyButton").interactable);
		Assert.Equal(0.25f, SoundController.musicLevel);
		Assert.Equal(0.75f, SoundController.volumeLevel);
		Assert.Equal(1600, Screen.width);
		Assert.False(Screen.fullScreen);

		QualitySettings.SetQualityLevel(5);
		Start();
		OptionsData options = SavedConfigManager.currentOptions;
		Assert.Equal(0.25f, options.musicVolume);
		Assert.Equal(0.75f, options.soundVolume);
		Assert.Equal(20f, options.LOSTime);
		Assert.Equal(500, options.deadSoldiersCount);
		Assert.True(options.unitShadows);
		Assert.Equal(2, QualitySettings.GetQualityLevel());
	}

	[Fact]
	public void ReboundKeyIsKeptAndTakenFromTheActionThatHadIt()
	{
		Start();
		RootController screen = OpenScreen();
		Controls controls = screen.GetComponentInChildren<Controls>();
		HotKeyElement halt = Field<HotKeyElement>(controls, "haltButton");
		halt.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
		Input.SetKey(KeyCode.P, true);
		Frames(1);
		Assert.Equal(KeyCode.P, halt.Key);
		Assert.Equal(KeyCode.None, Field<HotKeyElement>(controls, "playButton").Key);
		screen.OnApplyClick();

		Start();
		UserControlsController.UserControlsData keys = UserControlsController.currentConfig;
		Assert.Equal(KeyCode.P, keys.halt);
		Assert.Equal(KeyCode.None, keys.play);
		Assert.Equal(KeyCode.C, keys.charge);
		Assert.Equal(EInputScheme.New, keys.inputScheme);
		Assert.Equal(0.5f, keys.leftMouseLongPressDelay);
	}

	[Fact]
	public void BackUndoesTheVolumePreviewAndKeepsNothing()
	{
		Start();
		SoundController.musicLevel = SavedConfigManager.currentOptions.musicVolume;
		RootController screen = OpenScreen();
		var sound = screen.GetComponentInChildren<UI.Shared.Options.Sound>();
		Field<Slider>(sound, "music").value = 0.1f;
		sound.UpdateMusic();
		Assert.Equal(0.1f, SoundController.musicLevel);

		screen.OnBackClick();
		Assert.Equal(0.6f, SoundController.musicLevel);
		Assert.False(File.Exists(Config.OPTIONS_FILE));
		Assert.False(File.Exists(Config.CURRENT_CONTROLS_FILE));
	}

	[Fact]
	public void BadOptionsFileGivesDefaultsAndOnlyAForeignOneIsRewritten()
	{
		File.WriteAllText(Config.OPTIONS_FILE, "\u000dUGOptions v16 and more");
		Start();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		using (var r = new BinaryReader(File.OpenRead(Config.OPTIONS_FILE)))
		{
			Assert.Equal("UGOptions v17", r.ReadString());
		}

		byte[] truncated = File.ReadAllBytes(Config.OPTIONS_FILE)[..20];
		File.WriteAllBytes(Config.OPTIONS_FILE, truncated);
		SavedConfigManager.currentOptions.musicVolume = 0.1f;
		Start();
		Assert.Equal(0.6f, SavedConfigManager.currentOptions.musicVolume);
		Assert.Equal(truncated, File.ReadAllBytes(Config.OPTIONS_FILE));
	}

	[Fact]
	public void RefusedControlsFilesGiveACopyOfTheDefaults()
	{
		var data = new UserControlsController.UserControlsData(UserControlsController.DefaultData) { halt = KeyCode.F1 };
		foreach (var (header, version, dataVersion) in new[] { ("Settings", 0, 6), ("Controls", 1, 6), ("Controls", 0, 5) })
		{
			using (var w = new BinaryWriter(File.Create(Config.CURRENT_CONTROLS_FILE)))
			{
				w.Write(header);
				w.Write((ushort)version);
				long start = w.BaseStream.Position;
				data.Write(w);
				w.BaseStream.Position = start;
				w.Write((ushort)dataVersion);
			}
			Start();
			Assert.Equal(KeyCode.H, UserControlsController.currentConfig.halt);
			Assert.NotSame(UserControlsController.DefaultData, UserControlsController.currentConfig);
		}
	}

	[Fact]
	public void VersionFourControlsTakeTheNewerKeysFromTheDefaults()
	{
		using (var w = new BinaryWriter(File.Create(Config.CURRENT_CONTROLS_FILE)))
		{
			w.Write("Controls");
			w.Write((ushort)0);
			w.Write((ushort)4);
			w.Write((int)EInputScheme.Old);
			for (int i = 0; i < 15; i++)
			{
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
		Assert.Equal(KeyCode.W, keys.up);
		Assert.Equal(KeyCode.D, keys.right);
		Assert.True(keys.chargeOnRDC);
		Assert.Equal(0.2f, keys.leftMouseDoubleClickDelay);
		Assert.Equal(0.9f, keys.leftMouseLongPressDelay);
	}
}
