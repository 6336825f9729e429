/*
 * Tests four client services. An application controller stops only the services that started and
 * then terminates once. Resuming the away notification clears a suspension set for today. The MCP
 * server runs only when asked and stops when its input ends. Error-code help is found only for
 * known codes and falls back to English.
 */
using System.IO.Pipelines;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Tracker.Mcp;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using StreamServerTransport = ModelContextProtocol.Server.StreamServerTransport;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.StartupServices;
using static Oblatix.ManicTime.Shared.StartupServices.StartupServiceStartResult;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace Tests.Client;

public class ClientServicesTests
{
    /// <summary>
    /// One options instance is shared by both MCP calls in this class.
    /// </summary>
    private static readonly McpServerOptions Mcp = new(IpcClientOptions.CreateUnixDomainSocket("x"), null);

    /// <summary>
    /// A fake service: StartAsync reports the preset result, and StopAsync logs "stop " plus that
    /// result before it can throw an IOException, so the log shows every stop that was attempted,
    /// including a failing one.
    /// </summary>
    private sealed class Service(StartupServiceStartResult result, List<string> log, bool failStop = false) : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken ct) => Task.FromResult(result);

        public Task StopAsync(CancellationToken ct)
        {
            log.Add($"stop {result}");
            return failStop ? throw new IOException() : Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ExitStopsStartedServicesThenTerminatesOnce()
    {
        var log = new List<string>();
        // Expected: the NotStarted service is never stopped. The third service's failing stop
        // still lets "terminate" run. The second ExitAsync adds nothing. Both stop entries read
        // "stop Started", so the order of stops is not checked.
        var controller = new ApplicationController(
            [new Service(Started, log), new Service(NotStarted, log), new Service(Started, log, failStop: true)], () => log.Add("terminate"));
        await controller.StartAsync(default);
        await controller.ExitAsync();
        await controller.ExitAsync();
        Assert.Equal(["stop Started", "stop Started", "terminate"], log);
    }

    [Fact]
    public async Task ResumeClearsTodaysSuspension()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Setting the default for today's date, in yyyy-MM-dd form, is enough to make the snapshot
        // report a suspension for today.
        var settings = new GlobalAppSettings { Defaults = new DynamicSettings().Update("awayNotification.suspendedForDate", $"{today:yyyy-MM-dd}") };
        Assert.True(settings.GetSnapshot().ShouldSuspendAwayNotificationForDate(today));
        await new SuspendAwayNotificationService(settings).ResumeAwayNotificationAsync(default);
        Assert.False(settings.GetSnapshot().ShouldSuspendAwayNotificationForDate(today));
    }

    [Fact]
    public async Task McpServesOnlyWhenAskedUntilInputEnds()
    {
        // Without the argument that asks for it, the call returns false and serves nothing.
        Assert.False(await McpServerApp.StartIfRequestedAsync(["--other"], Mcp));
        // toServer carries client-to-server messages and toClient carries the replies, so each
        // side reads the other's writer.
        Pipe toServer = new(), toClient = new();
        var serving = McpServerApp.RunAsync(new StreamServerTransport(toServer.Reader.AsStream(), toClient.Writer.AsStream()), Mcp, default);
        await using (var client = await McpClient.CreateAsync(new StreamClientTransport(toServer.Writer.AsStream(), toClient.Reader.AsStream())))
        {
            // With these options the server offers no tools.
            Assert.Empty(await client.ListToolsAsync());
        }
        await toServer.Writer.CompleteAsync(); // end of input
        // Completing the writer ends the server's input, and RunAsync must then finish. WaitAsync
        // throws after ten seconds if it does not, which fails the test.
        await serving.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("Server.Unauthorized", "fr", "The server refused your sign-in")] // falls back to English
    [InlineData("Plugin.Failed", "en", null)]
    public void HelpOnlyForOwnErrorCodes(string code, string language, string? title)
    {
        // The code travels in Exception.Data under "ErrorCode", where ExceptionInfo picks it up.
        var error = new Exception { Data = { ["ErrorCode"] = code } };
        var filter = ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(ExceptionInfo.Create(error).ErrorCodeInfo!, SystemInfo.Current, null);
        // The null-conditional turns a missing help entry into a null title, which is what the
        // Plugin.Failed case expects.
        Assert.Equal(title, new ErrorCodeResourceCache().GetHelp(filter, language)?.Title);
    }
}
