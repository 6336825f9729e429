/*
 * Fills the Defaults layer of GlobalAppSettings with the client's settings and leaves every key
 * already there unchanged. Defaults is the lowest layer, so the user's file and the sources still
 * win over these values.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Web;

public static class WebClientSettings
{
    /// <summary>
    /// Defaults of the client's settings; the service addresses point at the stand-in server on 127.0.0.1.
    /// A key Defaults already holds is kept.
    /// </summary>
    public static void SetWebClient(this GlobalAppSettings settings)
    {
        // DynamicSettings is immutable: each Update returns a new tree, so the local is reassigned
        // each time and written back once at the end.
        var defaults = settings.Defaults;
        foreach (var (path, value) in new (string, object)[]
                 {
                     ("webClient.versionServiceUrl", "http://127.0.0.1:5080/version/"),
                     ("webClient.licenseServiceUrl", "http://127.0.0.1:5080/license/"),
                     ("webClient.cloudAuthority", "http://127.0.0.1:5080/cloud"),
                     ("webClient.cloudClientId", "mac-client"),
                     ("automaticVersionCheck.enabled", true),
                     ("tracking.dontShowAccessibilityView", false),
                     ("general.allowEditSettings", true),
                     ("general.dayStartShift", "00:00:00"),
                     ("privacyAndNotifications.comingFromAwayNotification", true)
                 })
        {
            // GetNode also gives null for a key that holds JSON null, so such a key gets the
            // default as well.
            if (defaults.GetNode(path) == null)
                defaults = defaults.Update(path, value);
        }
        settings.Defaults = defaults;
    }
}
