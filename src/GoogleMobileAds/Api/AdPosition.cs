namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents the ad's position on the screen.
    /// </summary>
    public enum AdPosition
    {
        /// <summary>
        /// Only the top and bottom screen edges; there is no centered or corner placement.
        /// </summary>
        Top,
        Bottom
    }
}
