namespace GoogleMobileAds.Common
{
    /// <summary>
    /// This interface is implemented by AdListener and is used for
    /// bridging listener calls back into C#.
    /// </summary>
    internal interface IAdListener
    {
        /// <summary>
        /// Called when an ad is successfully received.
        /// </summary>
        void FireAdLoaded();

        /// <summary>
        /// Called when an ad request failed.
        /// </summary>
        void FireAdFailedToLoad(string message);

        /// <summary>
        /// Called when an Activity is created in front of the app.
        /// e.g. an ad gets clicked and an internal browser is opened.
        /// </summary>
        void FireAdOpened();

        /// <summary>
        /// Called when an ad is closed and the Activity is going to be destroyed.
        /// </summary>
        void FireAdClosing();

        /// <summary>
        /// Called when an ad is closed and the Activity has been destroyed.
        /// </summary>
        void FireAdClosed();

        /// <summary>
        /// Called when an ad causes the user to leave the application.
        /// e.g. when a clicked ad opens the Play store.
        /// </summary>
        void FireAdLeftApplication();
    }
}
