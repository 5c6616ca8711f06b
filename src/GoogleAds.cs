/*
 * Shows a top banner and an interstitial ad unless the stored "unlock_gallery_inapp" flag is
 * nonzero. Initialize loads the banner and the first interstitial, and every close of an
 * interstitial destroys it and loads the next one. All state is static and shared by every caller.
 */
using UnityEngine;

using System;


using GoogleMobileAds.Api;



public class GoogleAds {
	
	public static InterstitialAd interstitialAd;

	public static BannerView bannerView = null;

	public static bool interstitialAdBeingShown;
	
	public static void Initialize() {

		// PlayerPrefs.GetInt returns 0 for a missing key, so ads load on a first run before any
		// purchase is stored.
		if(PlayerPrefs.GetInt("unlock_gallery_inapp") == 0) {
			bannerView = new BannerView("ca-app-pub-0000000000000000/0000000000", AdSize.Banner, AdPosition.Top);

			AdRequest request = new AdRequest.Builder().Build();
			bannerView.LoadAd(request);
			_ReloadInterstitialAd();
		}
	}
	
	public static void ShowFullscreenAd() {
		// When no ad has finished loading, nothing is shown and interstitialAdBeingShown stays
		// false.
		if(interstitialAd.IsLoaded()) {
			interstitialAd.Show();
			interstitialAdBeingShown = true;
		}
	}
	
	public static void Remove() {
		
		if (bannerView != null) {
			bannerView.Destroy();	
		}
	}
	
	public static void _ReloadInterstitialAd() {
		interstitialAd = new InterstitialAd("ca-app-pub-0000000000000000/1111111111");
		interstitialAd.AdClosed += _HandleAdClosed;
		AdRequest request = new AdRequest.Builder().Build();
		interstitialAd.LoadAd(request);
	}
	
	/// <summary>
	/// Wired to AdClosed in _ReloadInterstitialAd, so each replacement ad gets this handler too.
	/// </summary>
	public static void _HandleAdClosed(object sender, EventArgs args) {
		interstitialAdBeingShown = false;
		interstitialAd.Destroy();
		_ReloadInterstitialAd();
	}
	
	public static bool IsAdVisible() {
		return interstitialAdBeingShown;
	}
}
