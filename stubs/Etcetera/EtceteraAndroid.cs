// Stand-in for the alerts plug-in (EtceteraAndroid, EtceteraAndroidManager): alerts are printed with their buttons,
// and the user's answer (the host's Answer) raises alertButtonClickedEvent with the button's text.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	static readonly List<string[]> s_openAlerts = new List<string[]>();

	internal static void Show(params string[] buttons) { s_openAlerts.Add(buttons); }

	/// <summary>The host's part: the user taps a button of the newest open alert, the one on top.</summary>
	public static bool Answer(string button)
	{
		int index = s_openAlerts.Count - 1;
		if (index < 0 || Array.IndexOf(s_openAlerts[index], button) < 0)
		{
			Console.WriteLine("[alert] " + (index < 0 ? "no alert is open" : "the open alert has no button " + button));
			return false;
		}
		s_openAlerts.RemoveAt(index);
		if (alertButtonClickedEvent != null)
			alertButtonClickedEvent(button);
		return true;
	}
}

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Console.WriteLine("[alert] \"" + title + "\" \"" + message + "\" [" + positiveButton + "]");
		EtceteraAndroidManager.Show(positiveButton);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		Console.WriteLine("[alert] \"" + title + "\" \"" + message + "\" [" + positiveButton + "] [" + negativeButton + "]");
		EtceteraAndroidManager.Show(positiveButton, negativeButton);
	}

	/// <summary>Copies the file into the data folder's gallery.</summary>
	public static bool saveImageToGallery(string pathToPhoto, string title)
	{
		string gallery = Path.Combine(Application.persistentDataPath, "gallery");
		Directory.CreateDirectory(gallery);
		File.Copy(pathToPhoto, Path.Combine(gallery, title + Path.GetExtension(pathToPhoto)), true);
		Console.WriteLine("[gallery] saved " + title);
		return true;
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Console.WriteLine("[review] \"" + title + "\" \"" + message + "\" after " + launchesUntilPrompt + " launches");
	}

	public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData)
	{
		Console.WriteLine("[notification] \"" + title + "\" in " + secondsFromNow + " s");
	}
}
