// Stand-in for the social sign-in and sharing plug-in (FacebookAndroid, FacebookManager, Facebook,
// FacebookSessionDefaultAudience). Login opens a session with basic permissions only; reauthorizing adds the ones
// asked for; a feed dialog completes with a URL holding a post_id; a posted image and its text are kept in the
// data folder's facebook/ folder. Each answer comes half a second later, as from the device's own dialog.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public enum FacebookSessionDefaultAudience { NONE, ONLY_ME, FRIENDS, EVERYONE }

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action reauthorizationSucceededEvent;
	public static event Action<Prime31.P31Error> loginFailedEvent;
	public static event Action<string> dialogCompletedWithUrlEvent;
	public static event Action<Prime31.P31Error> dialogFailedEvent;

	internal const float g_answerDelay = 0.5f;

	internal static void SessionOpened() { Engine.Post(g_answerDelay, () => { if (sessionOpenedEvent != null) sessionOpenedEvent(); }); }
	internal static void Reauthorized() { Engine.Post(g_answerDelay, () => { if (reauthorizationSucceededEvent != null) reauthorizationSucceededEvent(); }); }
	internal static void DialogCompleted(string url) { Engine.Post(g_answerDelay, () => { if (dialogCompletedWithUrlEvent != null) dialogCompletedWithUrlEvent(url); }); }
}

public static class FacebookAndroid
{
	static List<object> s_permissions;
	static int s_posts;

	public static void init(bool printKeyHash) { Console.WriteLine("[facebook] init"); }

	public static void login()
	{
		Console.WriteLine("[facebook] login");
		s_permissions = new List<object> { "basic_info" };
		FacebookManager.SessionOpened();
	}

	public static bool isSessionValid() { return s_permissions != null; }

	public static List<object> getSessionPermissions() { return new List<object>(s_permissions ?? new List<object>()); }

	public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience defaultAudience)
	{
		Console.WriteLine("[facebook] publish permissions " + string.Join(",", permissions) + " for " + defaultAudience);
		foreach (string permission in permissions)
		{
			if (!s_permissions.Contains(permission))
				s_permissions.Add(permission);
		}
		FacebookManager.Reauthorized();
	}

	public static void showDialog(string dialogType, Dictionary<string, string> parameters)
	{
		List<string> shown = new List<string>();
		foreach (KeyValuePair<string, string> p in parameters)
			shown.Add(p.Key + "=" + p.Value);
		Console.WriteLine("[facebook] dialog " + dialogType + " " + string.Join(" ", shown));
		FacebookManager.DialogCompleted("fbconnect://success?post_id=" + (++s_posts));
	}
}

public class Facebook
{
	public static Facebook instance { get; } = new Facebook();

	public void postImage(byte[] image, string message, Action<string, object> completionHandler)
	{
		string folder = Path.Combine(Application.persistentDataPath, "facebook");
		Directory.CreateDirectory(folder);
		string post = Path.Combine(folder, "post_" + Directory.GetFiles(folder, "*.txt").Length);
		File.WriteAllBytes(post + ".img", image);
		File.WriteAllText(post + ".txt", message ?? string.Empty);
		Console.WriteLine("[facebook] posted image (" + image.Length + " bytes) \"" + message + "\"");
		Engine.Post(FacebookManager.g_answerDelay, () => completionHandler(null, Path.GetFileName(post)));
	}
}
