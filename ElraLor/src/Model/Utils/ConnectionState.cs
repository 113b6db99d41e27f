namespace ElraLor.Model.Utils
{
    /// <summary>
    /// Connection state of a site's appliances (DirectSite.ConnectionState); a new site without
    /// appliances is NotKnown.
    /// </summary>
    public enum ConnectionState
    {
        Connected,
        Disconnected,
        NotKnown
    }
}
