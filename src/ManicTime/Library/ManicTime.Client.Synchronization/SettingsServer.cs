/*
 * Describes the data server and builds it from the flat server.* keys of a settings snapshot.
 * GetServer returns null when no server id is set. Otherwise it fills the id, URL, device and
 * environment, and reads the credentials type to choose between cloud credentials and a user name
 * and password pair.
 */
using ManicTime.Client.Licensing.Cloud.CloudCommunication;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Synchronization;

/// <summary>The data server the client publishes to, as the settings describe it.</summary>
public class SettingsServer
{
    public required string Id { get; init; }

    public required string Url { get; init; }

    /// <summary>ServerBasicCredentials or CloudCredentials.</summary>
    public required object Credentials { get; init; }

    public string? EnvironmentId { get; init; }

    public string? DeviceName { get; init; }
}

public class ServerBasicCredentials
{
    public string UserName { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;
}

public static class SettingsServerExtensions
{
    /// <summary>The server under server.*; null when no server.id is set.</summary>
    public static SettingsServer? GetServer(this IGlobalAppSettingsSnapshot snapshot)
    {
        // An empty id counts as no server. SaveAsync in the wizard writes an empty server.id when
        // it leaves a server, so this check turns that saved state back into null.
        var id = snapshot.Get("server.id");
        if (string.IsNullOrEmpty(id))
            return null;
        // Any credentials type other than "cloud", including a missing one, yields basic
        // credentials. A missing user name, password or URL becomes an empty string rather than
        // null.
        return new SettingsServer
        {
            Id = id,
            Url = snapshot.Get("server.url") ?? string.Empty,
            EnvironmentId = snapshot.Get("server.environmentId"),
            DeviceName = snapshot.Get("server.deviceName"),
            Credentials = snapshot.Get("server.credentials.type") == "cloud"
                ? new CloudCredentials()
                : new ServerBasicCredentials
                {
                    UserName = snapshot.Get("server.credentials.userName") ?? string.Empty,
                    Password = snapshot.Get("server.credentials.password") ?? string.Empty
                }
        };
    }
}
