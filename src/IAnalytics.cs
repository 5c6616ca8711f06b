/*
 * Base component whose virtual hooks are all empty, so attaching it directly makes every analytics
 * call a no-op. Subclasses override the hooks they send.
 */
using UnityEngine;

[System.Serializable]
public class IAnalytics : MonoBehaviour
{
    //--------------------------------------------------------------------------
    public virtual void OnStartSession()
    {

    }

    public virtual void OnEndSesstion()
    {

    }

    public virtual void LogEvent(string eventTitle)
    {

    }

    public virtual void LogEventWithValue(string eventTitle, long value)
    {

    }

    public virtual void LogScreen(string screenTitle)
    {

    }
}
