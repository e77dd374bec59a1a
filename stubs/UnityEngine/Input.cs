// Stand-in for the Unity engine's Input, Screen, Cursor and Event. There are no devices: the start or a test sets the
// state through the stand-in's own calls (Input.SetKey, SetMouseButton, SetMousePosition; Screen.SetResolution); no axis
// moves. A key or button set between frames is seen from the next frame on, and its Down / Up are true in that frame only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Input
	{
		struct KeyState
		{
			public bool before;
			public bool after;
			public int frame;
		}

		static readonly Dictionary<KeyCode, KeyState> keys = new Dictionary<KeyCode, KeyState>();

		public static Vector3 mousePosition { get; private set; }
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static int touchCount
		{
			get { return 0; }
		}

		/// <summary>Presses (true) or releases (false) a key or mouse button: seen from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			bool now = GetKey(key);
			keys[key] = new KeyState { before = now, after = down, frame = Time.frameCount + 1 };
		}

		/// <summary>Presses or releases mouse button 0 (left), 1 (right) or 2 (middle).</summary>
		public static void SetMouseButton(int button, bool down)
		{
			SetKey(KeyCode.Mouse0 + button, down);
		}

		/// <summary>Moves the mouse to a point in pixels from the bottom left of the screen.</summary>
		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		/// <summary>Releases every key and button: a fresh input state, for tests.</summary>
		public static void Reset()
		{
			keys.Clear();
			mousePosition = Vector3.zero;
		}

		public static bool GetKey(KeyCode key)
		{
			return keys.TryGetValue(key, out KeyState s) && (Time.frameCount >= s.frame ? s.after : s.before);
		}

		/// <summary>A key by Unity's name for it: "a", "1", "up", "left shift", "right ctrl", "[1]" (keypad), "mouse 0", ...</summary>
		public static bool GetKey(string name)
		{
			string n = name.Replace(" ", "").Replace("ctrl", "control").Replace("cmd", "command");
			if (n.Length == 1 && char.IsDigit(n[0]))
			{
				n = "Alpha" + n;
			}
			else if (n == "up" || n == "down" || n == "left" || n == "right")
			{
				n += "arrow";
			}
			else if (n.StartsWith("[") && n.EndsWith("]"))
			{
				n = "keypad" + n.Trim('[', ']');
			}
			if (!Enum.TryParse(n, true, out KeyCode key) || char.IsDigit(n[0]))
			{
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			}
			return GetKey(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keys.TryGetValue(key, out KeyState s) && Time.frameCount == s.frame && s.after && !s.before;
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return keys.TryGetValue(KeyCode.Mouse0 + button, out KeyState s) && Time.frameCount == s.frame && !s.after && s.before;
		}

		public static bool anyKey
		{
			get { return keys.Keys.Any(GetKey); }
		}

		public static bool anyKeyDown
		{
			get { return keys.Keys.Any(GetKeyDown); }
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	/// <summary>The window or full screen; by default 1920 x 1080, full screen, on a 1920 x 1080 display at 60 Hz. The
	/// choice is kept in PlayerPrefs (in the data folder) under the player's keys, so the next start has it.</summary>
	public static class Screen
	{
		const string WidthKey = "Screenmanager Resolution Width";
		const string HeightKey = "Screenmanager Resolution Height";
		const string FullScreenKey = "Screenmanager Is Fullscreen mode";

		public static int width
		{
			get { return PlayerPrefs.GetInt(WidthKey, 1920); }
		}

		public static int height
		{
			get { return PlayerPrefs.GetInt(HeightKey, 1080); }
		}

		public static bool fullScreen
		{
			get { return PlayerPrefs.GetInt(FullScreenKey, 1) != 0; }
			set { PlayerPrefs.SetInt(FullScreenKey, value ? 1 : 0); }
		}

		/// <summary>The display's modes, the stand-in's fixed list.</summary>
		public static Resolution[] resolutions
		{
			get
			{
				return new[] { Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080) };
			}
		}

		static Resolution Mode(int w, int h)
		{
			return new Resolution { width = w, height = h, refreshRate = 60 };
		}

		/// <summary>In full screen the screen's mode; in a window the display's (desktop) mode.</summary>
		public static Resolution currentResolution
		{
			get { return fullScreen ? Mode(width, height) : Mode(1920, 1080); }
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
		{
			PlayerPrefs.SetInt(WidthKey, width);
			PlayerPrefs.SetInt(HeightKey, height);
			fullScreen = fullscreen;
		}
	}

	public enum CursorMode
	{
		Auto,
		ForceSoftware
	}

	public static class Cursor
	{
		/// <summary>The texture of the last SetCursor (null: the system cursor); the stand-in's own, for tests.</summary>
		public static Texture2D texture { get; private set; }

		public static Vector2 hotspot { get; private set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}

	/// <summary>A GUI event; the game only keeps lists of them.</summary>
	public class Event
	{
	}
}
