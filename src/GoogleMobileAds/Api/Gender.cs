namespace GoogleMobileAds.Api
{
    /// <summary>
    /// Represents a type of gender.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value.
        /// </summary>
        Unknown,
        Male,
        Female,
    }
}
