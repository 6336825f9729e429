using System.Net;
using System.Net.Http.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Client.VersionService;

/// <summary>
/// Asks the version service (setting <c>webClient.versionServiceUrl</c>) for the newest release.
/// </summary>
public class VersionServiceClient
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly GlobalAppSettings _globalAppSettings;

    public VersionServiceClient(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Null when the service knows no release for that application and beta flag.
    /// </summary>
    public async Task<VersionDetails?> GetLatestVersionNumberAsync(string applicationName, string cultureName, bool isBeta, CancellationToken ct)
    {
        var baseUrl = _globalAppSettings.GetSnapshot().Get("webClient.versionServiceUrl");
        var url = $"{baseUrl}latest?application={Uri.EscapeDataString(applicationName)}&beta={(isBeta ? "true" : "false")}&culture={Uri.EscapeDataString(cultureName)}";
        using var response = await Http.GetAsync(url, ct).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<VersionDetails>(ct).ConfigureAwait(false);
    }
}
