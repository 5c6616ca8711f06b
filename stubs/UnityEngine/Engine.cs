// The host's part of the engine stand-in: the scene's objects, the frame loop (lifecycle calls, coroutines,
// simulated time), input set by the host, callbacks that plug-in stand-ins post for later frames, and the record
// of each frame's GUI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<float, Action>> s_posted = new List<KeyValuePair<float, Action>>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		/// <summary>What the last frame's OnGUI calls drew, lower GUI.depth last (on top).</summary>
		public static List<GuiItem> Drawn { get; private set; } = new List<GuiItem>();

		public static IEnumerable<GameObject> Objects { get { return s_objects; } }

		/// <summary>Runs the action at the start of the first frame that is at least delay seconds later.</summary>
		public static void Post(float delay, Action action) { s_posted.Add(new KeyValuePair<float, Action>(Time.time + delay, action)); }

		public static void SetMouse(Vector2 topLeftPosition, bool down, bool up)
		{
			Input.mousePosition = new Vector3(topLeftPosition.x, Screen.height - topLeftPosition.y, 0);
			Input.s_mouseDown = down;
			Input.s_mouseUp = up;
		}

		/// <summary>Touches at top-left positions; the engine reports them from the bottom left.</summary>
		public static void SetTouches(TouchPhase phase, params Vector2[] topLeftPositions)
		{
			Input.touches = topLeftPositions.Select(p => new Touch { position = new Vector2(p.x, Screen.height - p.y), phase = phase }).ToArray();
		}

		public static void SetKey(KeyCode key) { Input.s_key = key; }
		public static void SetAcceleration(Vector3 acceleration) { Input.acceleration = acceleration; }

		public static void Frame(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;

			foreach (KeyValuePair<float, Action> posted in s_posted.Where(p => p.Key <= Time.time).ToList())
			{
				s_posted.Remove(posted);
				_Run(posted.Value);
			}
			foreach (MonoBehaviour behaviour in _Active())
			{
				if (!behaviour.m_started)
				{
					behaviour.m_started = true;
					_Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in _Active())
				_Call(behaviour, "Update");
			// FixedUpdate runs exactly once a frame, after Update, whereas Unity runs it on its
			// own fixed step, zero or more times a frame and before Update.
			foreach (MonoBehaviour behaviour in _Active())
				_Call(behaviour, "FixedUpdate");
			foreach (Coroutine coroutine in s_coroutines.ToList())
			{
				if (!coroutine.m_done && !coroutine.m_endOfFrame && coroutine.m_resumeFrame <= Time.frameCount && coroutine.m_resumeTime <= Time.time)
					Step(coroutine);
			}

			GUI.BeginFrame();
			List<KeyValuePair<int, GuiItem>> drawn = new List<KeyValuePair<int, GuiItem>>();
			foreach (MonoBehaviour behaviour in _Active())
			{
				GUI.BeginComponent();
				int before = GUI.s_items.Count;
				// OnGUI is called once a frame here, whereas Unity calls it several times a frame,
				// once for each GUI event such as layout and repaint.
				_Call(behaviour, "OnGUI");
				drawn.AddRange(GUI.s_items.Skip(before).Select(i => new KeyValuePair<int, GuiItem>(GUI.depth, i)));
			}
			Drawn = drawn.OrderByDescending(d => d.Key).Select(d => d.Value).ToList();

			foreach (Coroutine coroutine in s_coroutines.ToList())
			{
				if (!coroutine.m_done && coroutine.m_endOfFrame)
				{
					coroutine.m_endOfFrame = false;
					Step(coroutine);
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);

			Input.s_mouseDown = Input.s_mouseUp = false;
			Input.s_key = KeyCode.None;
		}

		public static void Pause(bool pause)
		{
			foreach (MonoBehaviour behaviour in _Behaviours())
				_Call(behaviour, "OnApplicationPause", pause);
		}

		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in _Behaviours())
				_Call(behaviour, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		internal static void Step(Coroutine coroutine)
		{
			bool more = false;
			_Run(() => more = coroutine.m_routine.MoveNext());
			if (!more)
			{
				coroutine.m_done = true;
				return;
			}
			object current = coroutine.m_routine.Current;
			WaitForSeconds wait = current as WaitForSeconds;
			coroutine.m_resumeFrame = Time.frameCount + 1;
			// Only WaitForSeconds and WaitForEndOfFrame are told apart. A yielded nested coroutine
			// or any other value just resumes next frame, whereas Unity waits for a yielded
			// coroutine to finish.
			coroutine.m_resumeTime = wait != null ? Time.time + wait.m_seconds : 0f;
			coroutine.m_endOfFrame = current is WaitForEndOfFrame;
		}

		static List<MonoBehaviour> _Behaviours()
		{
			return s_objects.ToList().SelectMany(o => o.m_components.OfType<MonoBehaviour>()).ToList();
		}

		static List<MonoBehaviour> _Active()
		{
			return _Behaviours().Where(b => b.gameObject.m_active).ToList();
		}

		static void _Call(MonoBehaviour behaviour, string method, params object[] args)
		{
			Type type = behaviour.GetType();
			string key = type.FullName + "." + method;
			MethodInfo info;
			if (!s_methods.TryGetValue(key, out info))
			{
				for (Type t = type; info == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args.Select(a => a.GetType()).ToArray(), null);
				s_methods[key] = info;
			}
			if (info != null && (method == "Start" || method.StartsWith("OnApplication") || behaviour.gameObject.m_active))
				_Run(() => info.Invoke(behaviour, args));
		}

		/// <summary>As in the engine, an exception in a script is logged and the frame goes on.</summary>
		static void _Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Console.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace);
			}
		}
	}
}
