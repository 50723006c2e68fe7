// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// The device: time, screen, application, log, network address and saved preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

	// The stand-in device's display: 1280 x 800 points, whatever the orientation asked for.
	public static class Screen
	{
		public static int width => 1280;
		public static int height => 800;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public static class Application
	{
		public static void Quit() { Player.QuitRequested = true; }
	}

	public static class Debug
	{
		/// <summary>
		/// Messages go to standard error, not to Unity's console or player log.
		/// </summary>
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get; internal set; }
	}

	// The stand-in device sits on loopback.
	public static class Network
	{
		public static NetworkPlayer player => new NetworkPlayer { ipAddress = "127.0.0.1" };
	}

	// Kept in PlayerPrefs.txt in the current folder: one key<TAB>type<TAB>value line each (tab, newline and
	// backslash written as \t, \n, \\).
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static readonly object sync = new object();
		static Dictionary<string, (string type, string value)> prefs;

		static Dictionary<string, (string type, string value)> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, (string, string)>();
					if (File.Exists(FileName))
						foreach (string line in File.ReadAllLines(FileName, Encoding.UTF8))
						{
							string[] parts = line.Split('\t');
							if (parts.Length == 3)
								prefs[Unescape(parts[0])] = (parts[1], Unescape(parts[2]));
						}
				}
				return prefs;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		static void Set(string key, string type, string value)
		{
			lock (sync)
			{
				Prefs[key] = (type, value);
				// The whole file is rewritten on every set, unlike Unity, which writes preferences
				// to disk on Save or when the application quits.
				Write();
			}
		}

		static bool TryGet(string key, string type, out string value)
		{
			lock (sync)
			{
				value = null;
				if (!Prefs.TryGetValue(key, out var entry) || entry.type != type)
					return false;
				value = entry.value;
				return true;
			}
		}

		static void Write()
		{
			var sb = new StringBuilder();
			foreach (var pair in Prefs)
				sb.Append(Escape(pair.Key)).Append('\t').Append(pair.Value.type).Append('\t').Append(Escape(pair.Value.value)).Append('\n');
			File.WriteAllText(FileName, sb.ToString(), Encoding.UTF8);
		}

		public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
		public static void SetString(string key, string value) => Set(key, "string", value ?? "");

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) =>
			TryGet(key, "int", out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0);
		public static float GetFloat(string key, float defaultValue) =>
			TryGet(key, "float", out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => TryGet(key, "string", out string v) ? v : defaultValue;

		public static bool HasKey(string key) { lock (sync) return Prefs.ContainsKey(key); }

		public static void DeleteAll()
		{
			lock (sync)
			{
				Prefs.Clear();
				Write();
			}
		}

		public static void Save() { lock (sync) Write(); }
	}
}
