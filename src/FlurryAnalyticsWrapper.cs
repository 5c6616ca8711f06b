/*
 * Unity component that forwards app lifecycle changes and user actions to FlurryAgent analytics.
 * Start registers this component as the static instance and opens a session. Pausing the app ends
 * the session and resuming opens a new one. Every session start also logs an "Application is
 * opened" event and a page view. Each On… method logs one named event, and two of them attach a
 * count or index as a string parameter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FlurryAnalyticsWrapper : MonoBehaviour
{
	private void Start() {
    	// Instance() returns null until this Start has run, and a later component's Start would
    	// replace this one.
    	m_flurryAnalyticsInstance = this;
    	_StartSession();
	}
	
	private void Update(){
	}

	public void OnApplicationPause(bool pauseStatus) {
    	if(pauseStatus){
        	_EndSession();
    	} else {
        	_StartSession();
    	}
	}
	
	public void OnApplicationQuit() {
    	_EndSession();
	}
	
	//publich events, which we plan to use
	public void OnPhotoTaken(int totalPhotos){
    	// Event parameters go to Flurry as string pairs, so the number is converted with ToString.
    	Dictionary<string, string> timeLine = new Dictionary<string, string>();
    	timeLine.Add("Total", totalPhotos.ToString());
    	FlurryAgent.Instance.logEvent("Photo taken", timeLine);
	}
	
	public void OnBeardUsed(int index){
    	Dictionary<string, string> usage = new Dictionary<string, string>();
    	usage.Add("Index", index.ToString());
    	FlurryAgent.Instance.logEvent("Beard used", usage);
	}
	
	public void OnPhotoSharedPublic(){
    	FlurryAgent.Instance.logEvent("Photo shared public");
	}
	
	public void OnLiked(){
    	FlurryAgent.Instance.logEvent("Photo liked");
	}
	
	public void OnClaimedFromLikesReceived(){
    	FlurryAgent.Instance.logEvent("Claimed from likes received");
	}
	
	public void OnClaimedFromLikesGiven(){
    	FlurryAgent.Instance.logEvent("Claimed from likes given");
	}
	
	public void OnMoreSlotsOpened(){
    	FlurryAgent.Instance.logEvent("More slots opened");
	}
	
	public void OnYourStatsOpened() {
    	FlurryAgent.Instance.logEvent("Your stats opened");
	}
	
	public void OnBearOnlockTried() {
    	FlurryAgent.Instance.logEvent("Beard unlock tried");
	}
	
	public void OnPhotoOverwritten() {
    	FlurryAgent.Instance.logEvent("Photo overwritten");
	}
	
	private void _StartSession() {
    	// m_sessionId is read at each start, so a changed value takes effect at the next resume.
    	FlurryAgent.Instance.onStartSession(m_sessionId);
    	FlurryAgent.Instance.logEvent("Application is opened");
    	FlurryAgent.Instance.onPageView();
	}
	
	private void _EndSession() {
    	FlurryAgent.Instance.onEndSession();
	}

	public string m_sessionId;
	public string m_sessionId_IOS;
	/// <summary>
	/// Assigned only in Start and static, so it is shared by all code calling Instance().
	/// </summary>
	public static FlurryAnalyticsWrapper m_flurryAnalyticsInstance = null;
	
	public FlurryAnalyticsWrapper()
	{
	}
	
	
	public static FlurryAnalyticsWrapper Instance() {
		return m_flurryAnalyticsInstance;
	}
}
