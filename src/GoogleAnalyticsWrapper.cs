/*
 * Adapts the IAnalytics calls to a GoogleAnalyticsV3 object. Every event is sent with the fixed
 * category "event" and action "action", the title as label, and 0 as value when none is given.
 * Nothing here assigns googleAnalytics, so it must be set before any call.
 */
using UnityEngine;

using System;

[System.Serializable]
public class GoogleAnalyticsWrapper : IAnalytics
{
    public GoogleAnalyticsV3 googleAnalytics;

    //--------------------------------------------------------------------------
    public override void OnStartSession()
    {
        googleAnalytics.StartSession();
    }

    public override void OnEndSesstion()
    {
        googleAnalytics.StopSession();
    }

    public override void LogEvent(string eventTitle)
    {
        googleAnalytics.LogEvent("event", "action", eventTitle, 0L);
    }

    public override void LogEventWithValue(string eventTitle, long value)
    {
        googleAnalytics.LogEvent("event", "action", eventTitle, value);
    }

    public override void LogScreen(string screenTitle)
    {
        googleAnalytics.LogScreen(screenTitle);
    }
}
