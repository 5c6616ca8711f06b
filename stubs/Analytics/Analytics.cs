// Stand-ins for the analytics plug-ins (FlurryAgent, GoogleAnalyticsV3): each call is printed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAgent
{
	public static FlurryAgent Instance { get; } = new FlurryAgent();
	public void onStartSession(string apiKey) { Console.WriteLine("[flurry] start session " + apiKey); }
	public void onEndSession() { Console.WriteLine("[flurry] end session"); }
	public void onPageView() { Console.WriteLine("[flurry] page view"); }
	public void logEvent(string eventId) { Console.WriteLine("[flurry] event \"" + eventId + "\""); }
	public void logEvent(string eventId, Dictionary<string, string> parameters)
	{
		Console.WriteLine("[flurry] event \"" + eventId + "\" " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)));
	}
}

/// <summary>
/// Each call is only printed, whereas the plug-in's component sends a hit to Google Analytics.
/// </summary>
public class GoogleAnalyticsV3 : MonoBehaviour
{
	public void StartSession() { Console.WriteLine("[analytics] start session"); }
	public void StopSession() { Console.WriteLine("[analytics] stop session"); }
	public void LogScreen(string title) { Console.WriteLine("[analytics] screen " + title); }
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Console.WriteLine("[analytics] event " + eventCategory + "/" + eventAction + " \"" + eventLabel + "\" " + value);
	}
}
