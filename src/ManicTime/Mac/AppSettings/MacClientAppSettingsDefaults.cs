/*
 * Extends the global app settings with Mac client defaults: the web client settings first, then a
 * version-check application name and a data directory under the user's Library folder.
 */
using Oblatix.ManicTime.Shared.AppSettings;

using ManicTime.Client.Web;

namespace ManicTime.Mac.AppSettings;

public static class MacClientAppSettingsDefaults
{
    public static void SetMacClientDefaults(this GlobalAppSettings appSettings)
    {
        var baseDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library");

        appSettings.SetWebClient();
        appSettings.Defaults = appSettings.Defaults
            .Update("automaticVersionCheck.applicationName", "ManicTime/Client/Mac")
            .Update("paths.dataDir", Path.Combine(baseDir, "Application Support", "ManicTime"));
    }
}
