namespace ElraLor.Common.Constants
{
    /// <summary>
    /// Mode in which SelectSitePage can be used.
    /// </summary>
    public enum SelectSiteMode
    {
        User, Schedule, SiteOverview, ApplyScheduleTo, CopyScheduleTo
    }
}
