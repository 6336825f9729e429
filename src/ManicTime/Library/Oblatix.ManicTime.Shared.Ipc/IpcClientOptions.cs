namespace Oblatix.ManicTime.Shared.Ipc;

/// <summary>How to reach the running tracker: a Unix domain socket.</summary>
public class IpcClientOptions
{
    private IpcClientOptions(string socketPath) => SocketPath = socketPath;

    public string SocketPath { get; }

    public static IpcClientOptions CreateUnixDomainSocket(string socketPath) => new(socketPath);
}

public static class IpcDomainSocketsPath
{
    /// <summary>The user's socket in the temp folder.</summary>
    public static string GetDefault() => Path.Combine(Path.GetTempPath(), $"tracker-{Environment.UserName}.sock");
}
