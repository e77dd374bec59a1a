/*
 * Loads and saves player options in a binary file that starts with a version header. Load first
 * takes the default options prefab and overlays the file's values only when the header matches. A
 * header mismatch or read error rewrites the file from the defaults, while a missing file is left
 * uncreated. Init loads, then applies the quality level.
 */
using UnityEngine;

using System;
using System.IO;

public static class SavedConfigManager {
	public static OptionsData currentOptions;

	/// <summary>
	/// Any header other than this exact string makes Load reject the file.
	/// </summary>
	private const string Header = "UGOptions v17";

	public static void Init() {
		Load();
		Debug.Log( "SavedConfigManager <color=green>Inited</color>" );
		Debug.Log( "Apply quality level: <color=yellow>" + currentOptions.qualityLevel + "</color>" );
		QualitySettings.SetQualityLevel( currentOptions.qualityLevel );
	}

	public static void LoadDefault() {
		GameObject defaultOptions = (GameObject)Resources.Load( "Prefabs/Data/DefaultOptions/Default" );
		DefaultOptionsBank optionBank = defaultOptions.GetComponent<DefaultOptionsBank>();
		currentOptions = optionBank.data;
	}

	/// <summary>
	/// Fields are read in the same order Save writes them, with floats stored as doubles.
	/// currentOptions is replaced only after every field is read, so a truncated file leaves the
	/// defaults in place.
	/// </summary>
	private static void LoadCurrent( BinaryReader r ) {
		OptionsData data;

		data.unitShadows = r.ReadBoolean();
		data.soundVolume = (float)r.ReadDouble();
		data.musicVolume = (float)r.ReadDouble();
		data.alwaysLos = r.ReadBoolean();
		data.LOSBrightness = (float)r.ReadDouble();
		data.LOSTime = (float)r.ReadDouble();
		data.tutorialDoNotShow = r.ReadBoolean();
		data.deadSoldiersCount = r.ReadInt32();
		// The quality level is not stored in the file, so it keeps the default's value.
		data.qualityLevel = currentOptions.qualityLevel;
		currentOptions = data;
	}

	private static void Load() {
		LoadDefault();

		if (!File.Exists( Config.OPTIONS_FILE )) {
			return;
		}

		bool reSave = true;

		FileStream f = null;

		try {
			f = new FileStream( Config.OPTIONS_FILE, FileMode.Open );
			BinaryReader r = new BinaryReader( f );
			string header = r.ReadString();

			switch (header) {
				case Header:
					reSave = false;
					LoadCurrent( r );
					break;

				default:
					Debug.LogWarning( "Error in options file. Default settings used" );
					break;
			}
		}
		catch (Exception e) {
			Debug.LogWarning( e.Message );
		}
		finally {
			if (f != null) {
				f.Close();
			}
		}

		if (reSave) {
			Save();
		}
	}

	/// <summary>
	/// FileMode.Create truncates any existing file. Errors are logged as warnings rather than
	/// thrown.
	/// </summary>
	public static void Save() {
		FileStream f = null;

		try {
			f = new FileStream( Config.OPTIONS_FILE, FileMode.Create );
			BinaryWriter w = new BinaryWriter( f );
			w.Write( Header );
			w.Write( currentOptions.unitShadows );
			w.Write( (double)currentOptions.soundVolume );
			w.Write( (double)currentOptions.musicVolume );
			w.Write( currentOptions.alwaysLos );
			w.Write( (double)currentOptions.LOSBrightness );
			w.Write( (double)currentOptions.LOSTime );
			w.Write( currentOptions.tutorialDoNotShow );
			w.Write( currentOptions.deadSoldiersCount );
		}
		catch (Exception e) {
			Debug.LogWarning( e.Message );
		}
		finally {
			if (f != null) {
				f.Close();
			}
		}
	}
}
