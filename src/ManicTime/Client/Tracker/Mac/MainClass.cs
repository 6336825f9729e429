using AppKit;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.TimeProviders;
using ManicTime.Client.Tracker.Mcp;
using ManicTime.Mac;

namespace ManicTime.Client.Tracker.Mac;

internal class MainClass
{
    // WARNING: Don't use DateTime.Now or DateTimeOffset.Now as it may be rounded to nearest millisecond
    private static readonly DateTimeOffset ApplicationStartTime = Clock.System.Now();

    static async Task Main(string[] args)
    {
        // Set before anything else so the MCP check and app startup see these details.
        SystemInfo.Current = new MacSystemInfo(ApplicationStartTime, args);

        // Check if we're being invoked as an MCP server
        bool isMcpSession = await McpServerApp.StartIfRequestedAsync(args,
            new McpServerOptions(IpcClientOptions.CreateUnixDomainSocket(IpcDomainSocketsPath.GetDefault()), null))
            .ConfigureAwait(false);
        if (isMcpSession)
        {
            // MCP server has completed - quit the macOS app
            return;
        }

        // Init must come before Main; Main runs the AppKit event loop and does not return while
        // the app runs.
        NSApplication.Init();
        NSApplication.Main(args);
    }
}
