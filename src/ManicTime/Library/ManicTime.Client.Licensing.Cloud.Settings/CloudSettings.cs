using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Licensing.Cloud.Settings;

// The cloud's sign-in address; SetWebClient gives its default.
public static class CloudSettings
{
    public static string CloudAuthority(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get("webClient.cloudAuthority")!.TrimEnd('/');
}
