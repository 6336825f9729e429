using System.Reflection;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.SystemInformation;
using ProtocolServerOptions = ModelContextProtocol.Server.McpServerOptions;

namespace ManicTime.Client.Tracker.Mcp;

/// <param name="ipcClientOptions">How to reach the running tracker.</param>
/// <param name="loggerFactory">The MCP server's logging; null logs nothing.</param>
public class McpServerOptions(IpcClientOptions ipcClientOptions, ILoggerFactory? loggerFactory)
{
    public IpcClientOptions IpcClientOptions { get; } = ipcClientOptions;
    public ILoggerFactory? LoggerFactory { get; } = loggerFactory;
}

/// <summary>
/// The MCP session the program runs instead of its window when started with --mcp. It offers no
/// tools.
/// </summary>
public static class McpServerApp
{
    /// <summary>
    /// False at once without --mcp; otherwise serves MCP on standard input/output until the
    /// input ends, then true.
    /// </summary>
    public static async Task<bool> StartIfRequestedAsync(string[] args, McpServerOptions options)
    {
        if (!args.Contains("--mcp"))
        {
            return false;
        }
        await RunAsync(new StdioServerTransport(ServerName, options.LoggerFactory), options, CancellationToken.None).ConfigureAwait(false);
        return true;
    }

    internal static async Task RunAsync(ITransport transport, McpServerOptions options, CancellationToken ct)
    {
        var serverOptions = new ProtocolServerOptions
        {
            ServerInfo = new Implementation { Name = ServerName, Version = SystemInfo.Current.ApplicationVersion.ToString() },
            ToolCollection = []
        };
        await using var server = McpServer.Create(transport, serverOptions, options.LoggerFactory);
        await server.RunAsync(ct).ConfigureAwait(false);
    }

    private static string ServerName => Assembly.GetEntryAssembly()?.GetName().Name ?? "tracker";
}
