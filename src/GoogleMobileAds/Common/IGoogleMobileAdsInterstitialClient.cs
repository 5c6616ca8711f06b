namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>
    /// Interface for Google Mobile Ads interstitial ad client.
    /// </summary>
    internal interface IGoogleMobileAdsInterstitialClient
    {
        /// <summary>
        /// Create an interstitial ad.
        /// </summary>
        void CreateInterstitialAd(string adUnitId);

        /// <summary>
        /// Loads an interstitial.
        /// </summary>
        void LoadAd(AdRequest request);
	
        /// <summary>
        /// Returns whether the interstitial ad is loaded.
        /// </summary>
        bool IsLoaded();

        /// <summary>
        /// Shows the interstitial ad.
        /// </summary>
	void ShowInterstitial();

        /// <summary>
        /// Destroys the interstitial ad.
        /// </summary>
	void DestroyInterstitial();
    }
}
