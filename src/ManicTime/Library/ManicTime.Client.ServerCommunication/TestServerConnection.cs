/*
 * Checks a data server by requesting api/me with HTTP Basic credentials and reading JSON from the
 * reply. GetAsync maps failures to error codes. A send failure becomes Server.Unreachable unless
 * the token was cancelled, a 401 becomes Server.Unauthorized, and any other non-success status
 * becomes Server.Unreachable.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Oblatix.ManicTime.Shared;

namespace ManicTime.Client.ServerCommunication;

// Calls the data server with Basic credentials; errors carry Data["ErrorCode"] Server.Unauthorized or Server.Unreachable.
public class TestServerConnection
{
    private readonly HttpClient _http = new();

    public Task TestAsync(string url, string userName, string password, CancellationToken ct) =>
        GetAsync<JsonElement>(url, userName, password, "api/me", ct);

    public async Task<T> GetAsync<T>(string url, string userName, string password, string path, CancellationToken ct)
    {
        HttpResponseMessage response;
        try
        {
            // Trailing slashes are trimmed before one '/' and the path are added, so a url with or
            // without a final slash gives the same address.
            var request = new HttpRequestMessage(HttpMethod.Get, url.TrimEnd('/') + "/" + path);
            request.Headers.Authorization = Basic(userName, password);
            response = await _http.SendAsync(request, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (!ct.IsCancellationRequested)
        {
            throw new InvalidOperationException($"{url} can't be reached.", e).WithErrorCode("Server.Unreachable");
        }
        using (response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new InvalidOperationException("Wrong user name or password.").WithErrorCode("Server.Unauthorized");
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"No data server at {url}.").WithErrorCode("Server.Unreachable");
            return (await response.Content.ReadFromJsonAsync<T>(JsonSerializerOptions.Web, ct).ConfigureAwait(false))!;
        }
    }

    /// <summary>
    /// Encodes "userName:password" as UTF-8, then as base64, which is the Basic scheme's token.
    /// </summary>
    internal static AuthenticationHeaderValue Basic(string userName, string password) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
}
