using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Licensing.Cloud.Settings;

/// <summary>The cloud's addresses; SetWebClient gives their defaults.</summary>
public static class CloudSettings
{
    public static string CloudAuthority(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get("webClient.cloudAuthority")!.TrimEnd('/');

    public static string CloudClientId(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get("webClient.cloudClientId")!;
}
