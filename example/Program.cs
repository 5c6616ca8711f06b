// The host's part: `example beard|lookalike|wobble [--admin]` builds the scene, runs its frames (50 a second of
// game time) and reads commands from standard input, one a line. Points are screen pixels from the top left.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// One simulated frame lasts 0.02 s, so a second of game time is 50 frames. Every Engine.Frame
	/// call made from here advances the clock by this step.
	/// </summary>
	const float g_frameTime = 0.02f;
	/// <summary>
	/// After a tilt, key, answer, resume or gesture, this many seconds of frames run before the
	/// next command is read, so scripts and coroutines can react. _Run(0.3) gives 15 frames.
	/// </summary>
	const float g_settleTime = 0.3f;

	public static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: example beard|lookalike|wobble [--admin]");
			// Without a scene name nothing is built and the exit code is 2.
			return 2;
		}
		Start(args[0], args.Contains("--admin"));
		string line;
		// Reading stops at the end of input or at a line that is "quit" once trimmed. Either way
		// Engine.Quit then calls each behaviour's OnApplicationQuit and saves PlayerPrefs.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			Command(line);
		Engine.Quit();
		return 0;
	}

	/// <summary>Builds the scene and lets its first second run.</summary>
	public static void Start(string scene, bool admin)
	{
		// Parsing and printing use the invariant culture, so decimals always use a dot. This is
		// set before the scene is built, so the scripts see it too.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scenes.Build(scene, admin);
		// 1.0 s is 50 frames, so Start and the first Updates have run before the first command
		// arrives.
		_Run(1.0f);
	}

	/// <summary>Carries out one typed command.</summary>
	public static void Command(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # are comments and do nothing.
		if (words.Length == 0 || words[0].StartsWith("#"))
			return;
		try
		{
			// The command word, the other words, and the rest of the line as one string are passed
			// on. This lets "answer" take button text with spaces: "answer  Not now" gives rest
			// "Not now".
			_Command(words[0], words.Skip(1).ToArray(), line.Trim().Substring(words[0].Length).Trim());
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			// Only bad input is caught. Too few numbers give IndexOutOfRangeException, and an
			// unknown command or KeyCode name gives ArgumentException. A number that is NaN gives
			// FormatException, which _Gesture and "wait" throw themselves. Any other exception
			// ends the program.
			Console.WriteLine("? " + line.Trim() + " (tap X Y, drag X1 Y1 X2 Y2, pinch X1 Y1 X2 Y2 TO_X1 TO_Y1 TO_X2 TO_Y2, tilt X Y Z, key NAME, wait SECONDS, answer BUTTON, pause, resume, screen, quit)");
		}
	}

	static void _Command(string command, string[] a, string rest)
	{
		// Words that are not numbers become NaN instead of throwing, so commands that take words
		// (key, answer) can share this array.
		float[] n = a.Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
		switch (command)
		{
			case "tap":
				// A tap has no move frames: one frame with the finger down, then one frame lifting
				// it at the same point.
				_Gesture(new[] { new Vector2(n[0], n[1]) }, new[] { new Vector2(n[0], n[1]) }, 0);
				break;
			case "drag":
				// A drag spends 10 frames moving, so its input covers 12 frames (0.24 s) before
				// the settle time.
				_Gesture(new[] { new Vector2(n[0], n[1]) }, new[] { new Vector2(n[2], n[3]) }, 10);
				break;
			case "pinch":
				_Gesture(new[] { new Vector2(n[0], n[1]), new Vector2(n[2], n[3]) }, new[] { new Vector2(n[4], n[5]), new Vector2(n[6], n[7]) }, 10);
				break;
			case "tilt":
				Engine.SetAcceleration(new Vector3(n[0], n[1], n[2]));
				_Run(g_settleTime);
				break;
			case "key":
				Engine.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true));
				_Run(g_settleTime);
				break;
			case "wait":
				if (float.IsNaN(n[0]))
					throw new FormatException();
				_Run(n[0]);
				break;
			case "answer":
				EtceteraAndroidManager.Answer(rest);
				_Run(g_settleTime);
				break;
			case "pause":
				// Pausing runs no frames; only resume lets the settle time pass.
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				_Run(g_settleTime);
				break;
			case "screen":
				_Screen();
				break;
			default:
				throw new ArgumentException(command);
		}
	}

	/// <summary>Fingers go down at from, move to to over the given frames, and lift; the first is also the mouse.</summary>
	static void _Gesture(Vector2[] from, Vector2[] to, int moveFrames)
	{
		if (from.Any(p => float.IsNaN(p.x) || float.IsNaN(p.y)) || to.Any(p => float.IsNaN(p.x) || float.IsNaN(p.y)))
			throw new FormatException();
		Engine.SetMouse(from[0], true, false);
		Engine.SetTouches(TouchPhase.Began, from);
		Engine.Frame(g_frameTime);
		for (int i = 1; i <= moveFrames; i++)
		{
			// t goes from 1/moveFrames to exactly 1. With 10 frames, i = 5 gives t = 0.5, halfway
			// between from and to. With 0 frames the loop never runs, so there is no division by
			// zero.
			float t = (float)i / moveFrames;
			Vector2[] at = from.Select((p, k) => p + (to[k] - p) * t).ToArray();
			Engine.SetMouse(at[0], false, false);
			Engine.SetTouches(TouchPhase.Moved, at);
			Engine.Frame(g_frameTime);
		}
		Engine.SetMouse(to[0], false, true);
		Engine.SetTouches(TouchPhase.Ended, to);
		Engine.Frame(g_frameTime);
		// The empty touch list stays set for the settle frames, so each Ended touch is reported
		// for one frame only.
		Engine.SetTouches(TouchPhase.Ended);
		_Run(g_settleTime);
	}

	static void _Run(float seconds)
	{
		// This runs round(seconds / 0.02) frames. The half-step margin keeps float error from
		// adding a frame: 0.3 gives 15 frames and 1.0 gives 50. Zero or negative seconds run none.
		for (float t = 0; t < seconds - g_frameTime * 0.5f; t += g_frameTime)
			Engine.Frame(g_frameTime);
	}

	static void _Screen()
	{
		Console.WriteLine("screen");
		// Lists only objects whose own activeSelf is set and that have a renderer.
		foreach (GameObject go in Engine.Objects.Where(o => o.activeSelf && o.renderer != null))
		{
			Material m = go.renderer.material;
			Texture texture = m.mainTexture;
			// Offset and scale are printed only when the material holds a _MainTex offset.
			string cut = m.offsets.ContainsKey("_MainTex") ? " offset " + _V(m.offsets["_MainTex"]) + " scale " + _V(m.scales["_MainTex"]) : string.Empty;
			Console.WriteLine("quad " + go.name + (go.renderer.enabled ? " shown" : " hidden") + " " + (texture == null ? "none" : texture.name.Length > 0 ? texture.name : "unnamed") + cut);
		}
		GuiItem previous = null;
		foreach (GuiItem drawn in Engine.Drawn)
		{
			// the pieces of one texture drawn with texture coordinates (a bordered box) print as one
			if (previous != null && drawn.WithTexCoords && previous.WithTexCoords && drawn.Texture == previous.Texture)
			{
				// The union of both rectangles: previous (10,10,20,20) and drawn (30,10,20,20)
				// merge into (10,10,40,20). Only items next to each other in Engine.Drawn are
				// merged.
				float right = Math.Max(previous.Rect.x + previous.Rect.width, drawn.Rect.x + drawn.Rect.width), bottom = Math.Max(previous.Rect.y + previous.Rect.height, drawn.Rect.y + drawn.Rect.height);
				previous.Rect.x = Math.Min(previous.Rect.x, drawn.Rect.x);
				previous.Rect.y = Math.Min(previous.Rect.y, drawn.Rect.y);
				previous.Rect.width = right - previous.Rect.x;
				previous.Rect.height = bottom - previous.Rect.y;
				continue;
			}
			if (previous != null)
				_Print(previous);
			previous = new GuiItem { IsLabel = drawn.IsLabel, WithTexCoords = drawn.WithTexCoords, Texture = drawn.Texture, Text = drawn.Text, Rect = drawn.Rect, Angle = drawn.Angle };
		}
		if (previous != null)
			_Print(previous);
		Console.WriteLine("end");
	}

	static void _Print(GuiItem item)
	{
		// Items lying wholly off screen are skipped. An item whose left edge is exactly at
		// Screen.width counts as off.
		if (item.Rect.x >= Screen.width || item.Rect.y >= Screen.height || item.Rect.x + item.Rect.width <= 0 || item.Rect.y + item.Rect.height <= 0)
			return;
		string what = item.IsLabel ? "label \"" + item.Text + "\"" : "texture " + (item.Text.Length > 0 ? item.Text : "unnamed");
		// Angles under 0.5 in size would print as 0, so they are left out.
		string rotated = Math.Abs(item.Angle) >= 0.5f ? " rotated " + _I(item.Angle) : string.Empty;
		Console.WriteLine(what + " " + _I(item.Rect.x) + " " + _I(item.Rect.y) + " " + _I(item.Rect.width) + " " + _I(item.Rect.height) + rotated);
	}

	/// <summary>
	/// Math.Round rounds halves to even: 2.5 prints as 2 and 3.5 as 4.
	/// </summary>
	static string _I(float f) { return ((int)Math.Round(f)).ToString(); }
	/// <summary>
	/// Prints up to three decimals without trailing zeros: 0.5 gives "0.5", 1 gives "1", 0.12345
	/// gives "0.123".
	/// </summary>
	static string _V(Vector2 v) { return v.x.ToString("0.###") + " " + v.y.ToString("0.###"); }
}
