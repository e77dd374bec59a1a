// Stand-in for the Unity engine's Time, Application, Debug and PlayerPrefs. The data folder is set by the start or a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
		Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
		Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public static class Application
	{
		static string folder;

		/// <summary>The folder that holds the game's data, persistent data and cache; the start or a test sets it.</summary>
		public static string dataFolder
		{
			get { return folder ?? (folder = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn")); }
			set { folder = value; PlayerPrefs.Unload(); }
		}

		/// <summary>
		/// Each path here is a subfolder of dataFolder, created when it is read; in Unity these
		/// paths come from the platform and the install.
		/// </summary>
		static string Under(string sub)
		{
			string path = Path.Combine(dataFolder, sub);
			Directory.CreateDirectory(path);
			return path.Replace('\\', '/');
		}

		public static string dataPath
		{
			get { return Under("Game_Data"); }
		}

		public static string persistentDataPath
		{
			get { return Under("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Under("temp"); }
		}

		/// <summary>
		/// Always true in this stub, whereas in Unity it is false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying
		{
			get { return true; }
		}
		/// <summary>
		/// Settable here so a test can pick the language; in Unity it is read-only and reports the
		/// system's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool runInBackground { get; set; }
		/// <summary>True once the game has called Quit.</summary>
		public static bool isQuitting { get; private set; }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static event Action quitting;

		[ThreadStatic] static bool raisingLog;

		public static void Quit()
		{
			if (isQuitting)
			{
				return;
			}
			isQuitting = true;
			FrameLoop.Broadcast("OnApplicationQuit");
			quitting?.Invoke();
		}

		/// <summary>Clears the quit flag, for a test that starts the game again.</summary>
		public static void ResetQuit()
		{
			isQuitting = false;
		}

		/// <summary>There is no renderer: the screenshot is a black PNG of the screen's size times superSize.</summary>
		public static void CaptureScreenshot(string filename, int superSize = 0)
		{
			int scale = Math.Max(1, superSize);
			File.WriteAllBytes(Path.IsPathRooted(filename) ? filename : Path.Combine(dataFolder, filename), BlankPng(Screen.width * scale, Screen.height * scale));
		}

		/// <summary>A PNG of 8-bit grey pixels, all 0: zlib-deflated rows of zeros.</summary>
		static byte[] BlankPng(int width, int height)
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8;
			Chunk(png, "IHDR", header);
			MemoryStream data = new MemoryStream();
			data.WriteByte(0x78);
			data.WriteByte(0x01);
			byte[] row = new byte[width + 1];
			using (DeflateStream deflate = new DeflateStream(data, CompressionLevel.Fastest, true))
			{
				for (int y = 0; y < height; y++)
				{
					deflate.Write(row, 0, row.Length);
				}
			}
			// Adler-32 of n zero bytes: a stays 1, b is n.
			byte[] adler = new byte[4];
			BigEndian(adler, 0, (uint)((long)height * row.Length % 65521) << 16 | 1);
			data.Write(adler, 0, 4);
			Chunk(png, "IDAT", data.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] bytes = new byte[data.Length + 12];
			BigEndian(bytes, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				bytes[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, bytes, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < bytes.Length - 4; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			BigEndian(bytes, bytes.Length - 4, ~crc);
			png.Write(bytes, 0, bytes.Length);
		}

		static void BigEndian(byte[] bytes, int at, uint value)
		{
			for (int i = 0; i < 4; i++)
			{
				bytes[at + i] = (byte)(value >> (24 - 8 * i));
			}
		}

		/// <summary>An exception in a handler is logged and goes no further; the handlers do not hear their own logging.</summary>
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (raisingLog)
			{
				return;
			}
			raisingLog = true;
			try
			{
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				raisingLog = false;
			}
		}
	}

	public static class Debug
	{
		/// <summary>Where the log is written; the console unless the start or a test sets another writer.</summary>
		public static TextWriter logWriter = Console.Out;

		static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			lock (logWriter)
			{
				logWriter.WriteLine(prefix + text);
			}
			Application.RaiseLog(text, stackTrace, type);
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		/// <summary>
		/// The context is ignored here; Unity uses it to point to that object in the editor when
		/// the message is selected.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		/// <summary>
		/// Draws nothing in this stub; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true)
		{
		}
	}

	/// <summary>Kept in PlayerPrefs.json in the persistent data folder.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
						: new Dictionary<string, object>();
				}
				return values;
			}
		}

		internal static void Unload()
		{
			values = null;
		}

		static void Set(string key, object value)
		{
			// Every set rewrites the whole file at once here, whereas Unity keeps changes in
			// memory until Save or quit.
			Values[key] = value;
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}
}
