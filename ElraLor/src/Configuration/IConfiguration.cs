/*
 * Settable app settings, including the API base URL and the B2C sign-in settings.
 */
namespace ElraLor.Configuration
{
    public interface IConfiguration
    {
        string EnvironmentOverlay { get; set; }

        string AppCenterConfig { get; set; }

        string ApiBaseUrl { get; set; }

        B2CSettings B2CSettings { get; set; }
    }
}
