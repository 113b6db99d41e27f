namespace ElraLor.Droid.DependancyObjects
{
    /// <summary>
    /// Splits a culture name such as "gsw-CH" into its parts; LanguageCode is the part before the first '-'.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Split('-')[0];
        }

        public string LanguageCode { get; }
    }
}
