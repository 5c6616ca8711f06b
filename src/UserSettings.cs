/*
 * Keeps per-user counters and the first-launch time in static fields backed by PlayerPrefs, so
 * they persist across runs. Initialize must be called first with a MonoBehaviour: it creates an id
 * and launch time if they are absent, loads the stored values, and starts a coroutine that
 * requests the user's public photos and like counts from a server, about five seconds after each
 * previous request finishes. Each method that changes a like counter updates its static field and
 * writes it back with an immediate Save. Received likes are summed from the server list, while
 * claims of received likes are tracked as a separate running total rather than subtracted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UserSettings
{
	/// <summary>
	/// Needed only to start the polling coroutine, since this static class cannot run coroutines
	/// itself.
	/// </summary>
	private static MonoBehaviour m_monoBehaviourInstance = null;
											
	public static string m_userId = null;	
	public static int m_likesGiven = 0;
	public static int m_likesSinceLastClaim = 0;
	public static int m_likesReceived = 0;
	/// <summary>
	/// Running total of received likes already claimed; the unclaimed amount shown to the user is
	/// m_likesReceived minus this.
	/// </summary>
	public static int m_likesReveicedAfterLastClaim = 0; // this is set when prizes are claimed
	public static DateTime m_firstLaunchTime;
    public static bool m_previousTransactionsRestored;

	public static List<UserPublicPhoto> m_publicPhotoData = new List<UserPublicPhoto>();

	public static void Initialize(MonoBehaviour monoBehaviourInstance)
	{
		m_monoBehaviourInstance = monoBehaviourInstance;
		
		// A new id also zeroes the stored given and received like counters, so a fresh user starts
		// from zero.
		if(!PlayerPrefs.HasKey("user_id"))
			CreateNewUserId();

		if(!PlayerPrefs.HasKey("first_launch_time"))
			CreateLaunchTime();
	
		m_userId = PlayerPrefs.GetString("user_id", "undefined");
		m_likesGiven = PlayerPrefs.GetInt("likes_given", 0);
		m_likesSinceLastClaim = PlayerPrefs.GetInt("likes_given_since_last_claim", 0);
		m_likesReceived = PlayerPrefs.GetInt("likes_received", 0);
		m_likesReveicedAfterLastClaim = PlayerPrefs.GetInt("likes_received_after_last_claim", 0);
		// Parses the string that CreateLaunchTime wrote with DateTime.ToString; the key exists by
		// now because it was created just above if it was missing.
		m_firstLaunchTime = DateTime.Parse(PlayerPrefs.GetString("first_launch_time", "undefined"));
        m_previousTransactionsRestored = PlayerPrefs.GetInt("previous_transactions_restored", 0) == 1;
			
		// Polling starts only after m_userId is loaded, because the request URL is built from it.
		m_monoBehaviourInstance.StartCoroutine(_GetUserPublicPhotoData());
	}

	public static void CreateLaunchTime()
	{
		DateTime firstDateTime = DateTime.Now;

		// When the gallery unlock flag is set, the launch time is backdated 14 days, so
		// GetSecondsPassedAfterInitialLaunch already reports at least that much.
		if(PlayerPrefs.GetInt("unlock_gallery_inapp", 0) == 1)
			firstDateTime = firstDateTime.Subtract(new TimeSpan(14, 0, 0, 0));

		PlayerPrefs.SetString("first_launch_time", firstDateTime.ToString());
		PlayerPrefs.Save();
	}

	public static void CreateNewUserId()
	{
		m_userId = System.Guid.NewGuid().ToString();
		
		PlayerPrefs.SetString("user_id", m_userId);
		PlayerPrefs.SetInt("likes_given", 0);
		PlayerPrefs.SetInt("likes_given_since_last_claim", 0);
		PlayerPrefs.SetInt("likes_received", 0);
		PlayerPrefs.Save();
	}

	public static void IncreaseLikesGivenCount()
	{
		m_likesGiven++;
		m_likesSinceLastClaim++;

		PlayerPrefs.SetInt("likes_given", m_likesGiven);
		PlayerPrefs.SetInt("likes_given_since_last_claim", m_likesSinceLastClaim);
		PlayerPrefs.Save();
	}

	public static void ClaimLikesGiven(int amountToClaim)
	{
		// Counts down by the claimed amount: with 7 given since the last claim, claiming 5 leaves
		// 2.
		m_likesSinceLastClaim -= amountToClaim;
		
		PlayerPrefs.SetInt("likes_given_since_last_claim", m_likesSinceLastClaim);
		PlayerPrefs.Save();
	}

	public static void ClaimLikesReceived(int amountToClaim)
	{
		// Unlike given likes, received claims are added to a separate total, and the unclaimed
		// count is derived by subtraction.
		m_likesReveicedAfterLastClaim += amountToClaim;
		
		PlayerPrefs.SetInt("likes_received_after_last_claim", m_likesReveicedAfterLastClaim);
		PlayerPrefs.Save();
	}
	
	public static int GetSecondsPassedAfterInitialLaunch()
	{
		TimeSpan timeSpanPassed = DateTime.Now.Subtract(m_firstLaunchTime);
		
		return (int)timeSpanPassed.TotalSeconds;
		
	}

	public static void SetBeardsToUnlocked()
	{
		// Moves the first launch 16 days back, so elapsed-time reads grow by 16 days; the flag
		// makes CreateLaunchTime backdate too if the launch time is ever recreated.
		m_firstLaunchTime = m_firstLaunchTime.Subtract(new TimeSpan(16, 0, 0, 0));
		
		PlayerPrefs.SetString("first_launch_time", m_firstLaunchTime.ToString());
		PlayerPrefs.SetInt("unlock_gallery_inapp", 1);
		PlayerPrefs.Save();
	}
    
    public static void SetPreviousTransactionsToRestored()
    {
        m_previousTransactionsRestored = true;

        PlayerPrefs.SetInt("previous_transactions_restored", 1);
        PlayerPrefs.Save();
    }

	private static IEnumerator _GetUserPublicPhotoData()
	{
		// Starting the timer 5 seconds in the past sends the first request immediately.
		float timeStarted = Time.time - 5;

		while(true)	
		{		
			// wait 5 seconds for next load
			while(Time.time - timeStarted < 5)
				yield return new WaitForSeconds(1);

			WWW www = new WWW("http://app-backend.example/apppweek/getuserimagedata.php?userid=" + m_userId);
			yield return www;
 	
			if(www.error != null)
				Debug.LogError("www request failed -> Get user public photo data error: " + www.error + ", time: " + Time.time);
			else 
			{
				m_publicPhotoData.Clear();
				// The received total is rebuilt from each response instead of accumulating across
				// polls.
				m_likesReceived = 0;

				// The response is space-separated pairs of photo id and like count: "a 3 b 4 "
				// gives two photos and 7 received likes, and the empty entry after the trailing
				// space is skipped.
				string[] splitData = www.text.Split(' ');

				for (int i = 0; i < splitData.Length; i+= 2)
				{
					if (splitData[i].Length <= 0)
						continue;

					UserPublicPhoto publicPhoto = new UserPublicPhoto();
					publicPhoto.publicId = splitData[i];
					publicPhoto.likes = int.Parse(splitData[i + 1]);
					m_likesReceived += publicPhoto.likes;
					m_publicPhotoData.Add(publicPhoto);
				}

				PlayerPrefs.SetInt("likes_received", m_likesReceived);
				PlayerPrefs.Save();
			}

            // The timer restarts after the response, on errors too, so the 5-second gap is
            // measured from completion.
            timeStarted = Time.time;
		}
		
	}

}
