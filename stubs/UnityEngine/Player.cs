// Stand-in for the Unity engine (UnityEngine): not a Unity API, the hooks that the stand-in player
// (stubs/UnityPlayer) drives: frames, input for the frame, and what the last GUI pass drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class GUIControl
	{
		public string Kind { get; }
		public Rect Rect { get; }
		public string Name { get; }
		public string Value { get; }
		public bool Enabled { get; }

		internal GUIControl(string kind, Rect rect, string name, string value, bool enabled)
		{
			Kind = kind;
			Rect = rect;
			Name = name;
			Value = value;
			Enabled = enabled;
		}
	}

	public static class Player
	{
		static readonly Dictionary<(Type, string), MethodInfo> callbacks = new Dictionary<(Type, string), MethodInfo>();

		public static Touch[] Touches { get; set; } = new Touch[0];
		public static List<KeyCode> KeysDown { get; set; } = new List<KeyCode>();
		public static Vector2? Click { get; set; }
		public static string TypedText { get; set; }
		public static IReadOnlyList<GUIControl> Controls { get; private set; } = new GUIControl[0];
		public static bool QuitRequested { get; set; }
		public static IEnumerable<GameObject> LiveGameObjects => GameObject.Live;

		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;

			List<MonoBehaviour> pending;
			while ((pending = Behaviours().Where(b => !b.started).ToList()).Count > 0)
				foreach (MonoBehaviour b in pending)
					if (Runs(b) && !b.started)
					{
						b.started = true;
						Call(b, "Start");
					}
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && Runs(b))
					Call(b, "Update");
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && Runs(b))
					Call(b, "LateUpdate");

			GUI.BeginPass(Click, TypedText);
			foreach (MonoBehaviour b in Behaviours())
				if (b.started && Runs(b))
					Call(b, "OnGUI");
			Controls = GUI.EndPass();

			Touches = new Touch[0];
			KeysDown = new List<KeyCode>();
			Click = null;
			TypedText = null;
		}

		static List<MonoBehaviour> Behaviours() =>
			GameObject.Live.SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(Runs).ToList();

		static bool Runs(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

		static void Call(MonoBehaviour b, string method)
		{
			Type type = b.GetType();
			if (!callbacks.TryGetValue((type, method), out MethodInfo m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				callbacks[(type, method)] = m;
			}
			if (m == null)
				return;
			try
			{
				// A Start declared as IEnumerator is invoked, but the iterator it returns is never
				// stepped, unlike Unity, which runs such a Start as a coroutine.
				m.Invoke(b, null);
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Console.Error.WriteLine("Exception in " + type.Name + "." + method + ": " + inner.Message + Environment.NewLine + inner.StackTrace);
			}
		}
	}
}
