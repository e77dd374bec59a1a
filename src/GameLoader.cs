/*
 * One-time global game initialization. Init either runs InitStep2 at once (a direct call from a
 * scene loader) or runs it behind the loading screen, then loads the main menu. Subsystems are
 * started in a fixed order inside InitStep2. The static flags share state between the two steps.
 */
using System.IO;
using UnityEngine;

public class GameLoader: MonoBehaviour
{
	private static bool inited = false;
	private static bool directCall = false;

	/// <summary>
	/// Pass true to skip the loading screen and the main-menu load, as the scene loaders do.
	/// </summary>
	public static void Init( bool directCall )
	{
		// Only InitStep2 sets inited, so later calls return once initialization has completed.
		if( inited )
		{
			return;
		}
		
		Application.runInBackground = false;

		GameLoader.directCall = directCall;

		LevelManager.Init();

		if( !directCall )
			LevelManager.ShowLoadingScreen( InitStep2 );
		else
			InitStep2();
	}

	private static void InitStep2()
	{
		// Sets the save folder under the persistent data path, ending in a separator so file names
		// can be appended directly.
		RuntimeVars.savedGameFolder = Application.persistentDataPath + Path.DirectorySeparatorChar + "Save" + Path.DirectorySeparatorChar;

		LordaTorLogger.Init();

		Debug.Log( "Loading game version: <color=yellow>1.0 rev.20111</color>" );

		RandomHelper.Init(); 
		UnityTimer.Timer.Init();
		Config.Init();
		Timer.Init();

		UserControlsController.Init();

		Languages.Load( Application.systemLanguage.ToString() );
		SavedConfigManager.Init();
		// Audio levels are copied from saved options, so SavedConfigManager must be initialized
		// first.
		SoundController.musicLevel = SavedConfigManager.currentOptions.musicVolume;
		SoundController.volumeLevel = SavedConfigManager.currentOptions.soundVolume;
		GlobalSoundManager.Init();

		BugReporterUI.Init();

		inited = true;

		if( !directCall )
			LevelManager.LoadMainMenu();
	}

	/// <summary>
	/// Finds the analytics component in the scene and keeps it across scene loads.
	/// </summary>
	void Awake()
	{
		RuntimeVars.ga = GameObject.FindObjectOfType<GoogleAnalyticsV4>();
		DontDestroyOnLoad( RuntimeVars.ga.gameObject );
		RuntimeVars.ga.bundleVersion = "1.0 rev.20111";
	}

	void Start()
	{
		Init( false );
	}
}
