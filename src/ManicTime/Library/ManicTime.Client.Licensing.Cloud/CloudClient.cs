/*
 * Signs in to the cloud and turns the result into a licence. CloudClient runs an OpenID Connect
 * login against the authority and client id read from the settings on each call.
 * CloudLicenseService sends the access token as a bearer token to the authority's subscription
 * endpoint, and stores that token as the licence data. CloudLicenseWebTokenReader later reads the
 * email claim from it.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Licensing.Cloud.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Licensing.Cloud;

// OpenID Connect sign-in (code flow, PKCE) at webClient.cloudAuthority.
public class CloudClient(GlobalAppSettings settings)
{
    public Task<LoginResult> LoginAsync(IBrowser browser, string redirectUri, CancellationToken ct)
    {
        var snapshot = settings.GetSnapshot();
        return new OidcClient(new OidcClientOptions
        {
            Authority = snapshot.CloudAuthority(), ClientId = snapshot.Get("webClient.cloudClientId"), RedirectUri = redirectUri,
            Scope = "openid profile email offline_access", Browser = browser
        }).LoginAsync(new LoginRequest(), ct);
    }
}

public class CloudLicense(string? email)
{
    public string? Email { get; } = email;
}

public static class CloudLicenseWebTokenReader
{
    // Licence data is the access token, a JWT with an "email" claim.
    public static CloudLicense Read(string licenseData)
    {
        // Takes the token's second dot-separated part, the JWT payload, and maps base64url
        // characters to standard base64. A token with fewer than two parts uses the fixed fallback
        // payload instead.
        var payload = (licenseData.Split('.') is [_, var p, ..] ? p : "e30").Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four. A 10-character payload becomes (10 + 3) / 4 * 4 = 12
        // characters, ending in two '='.
        using var json = JsonDocument.Parse(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')));
        return new CloudLicense(json.RootElement.TryGetProperty("email", out var email) ? email.GetString() : null);
    }
}

public class CloudLicenseService(GlobalAppSettings settings, ILR lr)
{
    private readonly HttpClient _http = new();

    /// <summary>
    /// Only a stored Subscription licence yields a cloud licence; any other type, or no licence,
    /// gives null.
    /// </summary>
    public CloudLicense? GetLicense() =>
        lr.Get() is { LicenseType: LicenseType.Subscription } license ? CloudLicenseWebTokenReader.Read(license.LicenseData) : null;

    // A refusal throws with ErrorCode Cloud.NoSubscription.
    public async Task<License> GetSubscriptionLicenseAsync(CloudAuthorizationData data, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, settings.GetSnapshot().CloudAuthority() + "/api/subscription");
        request.Headers.Authorization = new("Bearer", data.AccessToken);
        using var response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        // Any non-success status counts as no subscription; network failures propagate unchanged.
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException("The account has no cloud subscription.").WithErrorCode("Cloud.NoSubscription");
        var subscription = await response.Content.ReadFromJsonAsync<Subscription>(JsonSerializerOptions.Web, ct).ConfigureAwait(false);
        // A null body leaves FreeUpgradeExpirationDate null, and License.Status then reports the
        // subscription as Expired.
        return new License
        {
            LicenseType = LicenseType.Subscription, Name = data.Name ?? "", LicenseData = data.AccessToken,
            FreeUpgradeExpirationDate = subscription?.RenewsOn
        };
    }

    private sealed record Subscription(DateTime? RenewsOn);
}
