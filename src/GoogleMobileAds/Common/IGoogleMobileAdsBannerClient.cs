namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>
    /// Interface for Google Mobile Ads banner view client.
    /// </summary>
    internal interface IGoogleMobileAdsBannerClient
    {
        /// <summary>
        /// Creates a banner view.
        /// </summary>
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        /// <summary>
        /// Loads an advertisement.
        /// </summary>
        void LoadAd(AdRequest request);

        /// <summary>
        /// Shows the banner.
        /// </summary>
        void ShowBannerView();

        /// <summary>
        /// Hides the banner.
        /// </summary>
        void HideBannerView();

        /// <summary>
        /// Destorys the banner.
        /// </summary>
        void DestroyBannerView();
    }
}
