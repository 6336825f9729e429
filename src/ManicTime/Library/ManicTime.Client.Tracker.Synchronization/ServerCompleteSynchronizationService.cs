/*
 * Posts the configured device's name to the data server's sync endpoint for that device, and
 * records the start and the outcome in the shared ServerStatusCache. SynchronizeServerAsync marks
 * the send as running, then SendAsync checks the settings, sends one authenticated POST and maps
 * refusals to error codes. Any exception is recorded and rethrown, and the last successful sent
 * time stays in place.
 */
using System.Net;
using System.Net.Http.Json;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Synchronization;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Tracker.Synchronization;

public interface IServerCompleteSynchronizationService
{
    Task SynchronizeServerAsync(string serverId, CancellationToken ct);
}

/// <summary>
/// Sends the device's identity to the configured data server's sync endpoint (the tracked data
/// itself is not part of this client) and records the outcome in the status cache.
/// </summary>
public class ServerCompleteSynchronizationService : IServerCompleteSynchronizationService
{
    /// <summary>
    /// One HttpClient is shared by every instance. A request running past 30 seconds is cancelled
    /// by the client, which surfaces as a TaskCanceledException.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ServerStatusCache _serverStatusCache;

    public ServerCompleteSynchronizationService(GlobalAppSettings globalAppSettings, ServerStatusCache serverStatusCache)
    {
        _globalAppSettings = globalAppSettings;
        _serverStatusCache = serverStatusCache;
    }

    /// <summary>
    /// Faults with the recorded error; a refusal or an unreachable server carries its error code.
    /// </summary>
    public async Task SynchronizeServerAsync(string serverId, CancellationToken ct)
    {
        _serverStatusCache.RecordStart();
        try
        {
            await SendAsync(serverId, ct).ConfigureAwait(false);
            _serverStatusCache.RecordEnd(ObservableClock.Now, null);
        }
        catch (Exception ex)
        {
            // A missing status code means no answer arrived. A cancellation while the caller's
            // token is not cancelled is the client timeout. Both get Server.Unreachable, while a
            // cancellation by the caller gets no code.
            if (ex is HttpRequestException { StatusCode: null } || ex is TaskCanceledException && !ct.IsCancellationRequested)
            {
                ex.WithErrorCode("Server.Unreachable");
            }
            // Passing null keeps the previous sent time, so the status still shows the last
            // success next to the error.
            _serverStatusCache.RecordEnd(null, ex);
            throw;
        }
    }

    private async Task SendAsync(string serverId, CancellationToken ct)
    {
        var server = _globalAppSettings.GetSnapshot().GetServer();
        // Settings are read again for each send, so a server id that no longer matches the
        // settings fails instead of posting elsewhere.
        if (server == null || server.Id != serverId)
        {
            throw new InvalidOperationException($"Server '{serverId}' is not configured.");
        }
        if (server.EnvironmentId == null)
        {
            throw new InvalidOperationException("No device is selected for this server.").WithErrorCode("Server.DeviceNotFound");
        }
        // Cloud credentials are refused here, and only basic credentials reach the request.
        if (server.Credentials is not ServerBasicCredentials credentials)
        {
            throw new InvalidOperationException("This server needs a user name and password.").WithErrorCode("Server.Unauthorized");
        }
        // The environment id is escaped as a single path segment, and the trailing slash is
        // trimmed from the URL so the path does not double it.
        var url = $"{server.Url.TrimEnd('/')}/api/environments/{Uri.EscapeDataString(server.EnvironmentId)}/sync";
        using var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(new { deviceName = server.DeviceName ?? Environment.MachineName })
        };
        request.Headers.Authorization = TestServerConnection.Basic(credentials.UserName, credentials.Password);
        using var response = await Http.SendAsync(request, ct).ConfigureAwait(false);
        // 401 and 403 become Server.Unauthorized and 404 becomes Server.DeviceNotFound. Any other
        // failing status falls to EnsureSuccessStatusCode without a code.
        var code = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => "Server.Unauthorized",
            HttpStatusCode.NotFound => "Server.DeviceNotFound",
            _ => null
        };
        if (code != null)
        {
            throw new HttpRequestException($"The server answered {(int)response.StatusCode}.", null, response.StatusCode).WithErrorCode(code);
        }
        response.EnsureSuccessStatusCode();
    }
}
