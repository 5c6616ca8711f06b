/*
 * Holds placement and texture data for one pattern image. A locked image unlocks once enough
 * seconds have passed since the first launch.
 */
using System;
using UnityEngine;



[System.Serializable]

public class PatternImage {
		
	public float angle;

	public bool locked;

	public bool notifyOnUnlock = false;

	public Vector2 offset = new Vector2(0, 0);
	
	public float scale = 1;

	public float timeUntilUnlocked = 1.0f;

	public Texture2D texture;

	public bool IsLocked() {
		
		if(locked) {
			int secondsPassed = UserSettings.GetSecondsPassedAfterInitialLaunch();
			// For example, with 1.0 the image is locked at 0 seconds and unlocked from 1 second
			// on.
			return timeUntilUnlocked > secondsPassed;
		}
		return false;
	}
}
