// Stand-in for the engine's runtime services: coroutines' yield instructions, Time, Screen, Input, Application, Debug, PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		internal readonly IEnumerator m_routine;
		internal float m_resumeTime;
		internal int m_resumeFrame;
		internal bool m_endOfFrame;
		internal bool m_done;
		internal Coroutine(IEnumerator routine) { m_routine = routine; }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed portrait size unless the host sets it; Unity reports the real screen.
		/// </summary>
		public static int width { get; internal set; } = 768;
		public static int height { get; internal set; } = 1280;
	}

	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public enum KeyCode { None, Escape }

	public static class Input
	{
		internal static bool s_mouseDown, s_mouseUp;
		internal static KeyCode s_key;
		public static Vector3 mousePosition { get; internal set; }
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Vector3 acceleration { get; internal set; } = new Vector3(0, 0, -1);
		/// <summary>
		/// Only button 0 is ever down here; Unity also reports the other mouse buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_mouseUp; }
		public static bool GetKey(KeyCode key) { return key != KeyCode.None && s_key == key; }
		// a key the host sets lasts one frame: the frame it goes down
		public static bool GetKeyDown(KeyCode key) { return GetKey(key); }
	}

	public enum RuntimePlatform { OSXEditor, IPhonePlayer, Android }

	public static class Application
	{
		/// <summary>
		/// Fixed at Android in this stub; Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		static string s_dataDirSetting, s_dataPath;

		/// <summary>APP_DATA_DIR (default ./data), made when first asked for.</summary>
		public static string persistentDataPath
		{
			get
			{
				string setting = Environment.GetEnvironmentVariable("APP_DATA_DIR");
				if (s_dataPath == null || setting != s_dataDirSetting)
				{
					s_dataDirSetting = setting;
					s_dataPath = Path.GetFullPath(string.IsNullOrEmpty(setting) ? "data" : setting);
					Directory.CreateDirectory(s_dataPath);
				}
				return s_dataPath;
			}
		}

		/// <summary>
		/// Only prints the address; Unity opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[url] " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
	}

	/// <summary>Kept in playerprefs.json in the data folder, written on Save.</summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store s_store;
		static string s_file;

		static Store _Store()
		{
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
			if (s_store == null || s_file != file)
			{
				s_file = file;
				s_store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
			}
			return s_store;
		}

		public static bool HasKey(string key) { return _Store().ints.ContainsKey(key) || _Store().strings.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return _Store().ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue) { string v; return _Store().strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { _Store().strings.Remove(key); _Store().ints[key] = value; }
		public static void SetString(string key, string value) { _Store().ints.Remove(key); _Store().strings[key] = value; }
		public static void DeleteKey(string key) { _Store().ints.Remove(key); _Store().strings.Remove(key); }
		/// <summary>
		/// Only this call writes the file here; Unity also writes its prefs when the application
		/// quits.
		/// </summary>
		public static void Save() { File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(_Store())); }
	}
}

// SlotsView imports this namespace and uses nothing from it; a type is needed for it to exist in the assembly.
namespace UnityEngine.SocialPlatforms
{
	internal class Social { }
}
