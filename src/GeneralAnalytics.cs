/*
 * Routes the app's analytics calls to a single IAnalytics component found on the same GameObject.
 * Start records this component as the shared instance, looks up the implementation and opens a
 * session, and pause and resume end and restart that session. Each event method forwards a fixed
 * event name and an optional value. It does nothing when no implementation was found.
 */
using UnityEngine;
using System;

/// <summary>
/// Declares an attribute by this name whose constructor accepts a Type and stores nothing, so it
/// carries no data of its own.
/// </summary>
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
    public MonoPInvokeCallbackAttribute(Type type) { }
}

public class GeneralAnalytics : MonoBehaviour
{
    public static GeneralAnalytics generalAnalyticsInstance = null; // singleton pattern

    /// <summary>
    /// Returns null until some GeneralAnalytics has run Start. If several exist, the one that
    /// started last is returned.
    /// </summary>
    public static GeneralAnalytics Instance()
    {
        return generalAnalyticsInstance;
    }

    // Private Variables -------------------------------------------------------
    private IAnalytics analyticsImplementationClass;

    void Start()
    {
        // Assigned before the component check, so Instance is non-null even when every analytics
        // call will be ignored.
        generalAnalyticsInstance = this;

        analyticsImplementationClass = GetComponent<IAnalytics>();

        if (analyticsImplementationClass == null)
        {
            Debug.LogWarning("MISSING IANALYTICS CLASS OBJECT IMPLEMENTATION ATTACHED TO GENERALANALYTICS!");
            return;
        }

        analyticsImplementationClass.OnStartSession();
    }

    /// <summary>
    /// Unity calls this with true on pause and false on resume, so a session is closed while the
    /// app is in the background and a new one is opened on return.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (analyticsImplementationClass != null)
        {
            if (pauseStatus)
            {
                analyticsImplementationClass.OnEndSesstion();
            }
            else
            {
                analyticsImplementationClass.OnStartSession();
            }
        }
    }

    //--------------------------------------------------------------------------
    public enum ScreenType
    {
        SELECT_PATTERN,
        IAP_UNLOCK,
        MAKE_A_PHOTO,
        ASK_IF_UPLOAD_PUBLIC,
        REVIEW_PHOTO,
        YOUR_STATS,
        PUBLIC_GALLERY_FOCUS,
    }

    //--------------------------------------------------------------------------
    public void OnPhotoTaken(int beardId)
    {
        if (analyticsImplementationClass != null)
        {
            analyticsImplementationClass.LogEventWithValue("photo taken", beardId);
        }
    }

    public void OnPhotoSharedPublicLater()
    {
        if (analyticsImplementationClass != null)
        {
            analyticsImplementationClass.LogEvent("photo shared public later");
        }
    }

    public void OnPublicPhotoLiked()
    {
        if (analyticsImplementationClass != null)
        {
            analyticsImplementationClass.LogEvent("public photo liked");
        }
    }

    public void OnPhotoOverwritten()
    {
        if (analyticsImplementationClass != null)
        {
            analyticsImplementationClass.LogEvent("photo overwritten");
        }
    }

    public void OnMakePublicResult(int result)
    {
        if (analyticsImplementationClass != null)
        {
            analyticsImplementationClass.LogEventWithValue("make public result", result);
        }
    }


    public void OnEnteredNewScreen(ScreenType screenType)
    {
        if (analyticsImplementationClass != null)
        {
            // ToString yields the enum member's name, so SELECT_PATTERN is logged as the screen
            // "SELECT_PATTERN".
            analyticsImplementationClass.LogScreen(screenType.ToString());
        }
    }
}
