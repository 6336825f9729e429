/*
 * Tests ServerCompleteSynchronizationService against the server process that the StandInServer
 * fixture runs, reading the results back through ServerStatusCache. SyncAsync builds settings for
 * server "s1" with the given URL and password, then runs one synchronization that writes into the
 * shared _cache. Item and Status read the cached view with hardcoded web client translations. A
 * successful send records a time that SentAgoText measures against ObservableClock. A failed send
 * stores the thrown exception and leaves the time unset. A separate test queries the same server's
 * version endpoint.
 */
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Tracker.Synchronization;
using ManicTime.Client.VersionService;
using ManicTime.Client.Web.Localization;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace Tests.Client;

[Collection("ObservableClock")]
public class ServerSyncTests(StandInServer server) : IClassFixture<StandInServer>
{
    private readonly ServerStatusCache _cache = new();

    /// <summary>
    /// The default password is the one the success test sends. "wrong" makes the server refuse with
    /// Server.Unauthorized.
    /// </summary>
    private Task SyncAsync(string url, string password = "password")
    {
        var settings = new DynamicSettings("""{"server":{"id":"s1","environmentId":"e9","credentials":{"userName":"user"}}}""")
            .Update("server.url", url).Update("server.credentials.password", password);
        return new ServerCompleteSynchronizationService(new GlobalAppSettings { Defaults = settings }, _cache).SynchronizeServerAsync("s1", default);
    }

    private ServerStatusViewItem Item => _cache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance);

    private SyncStatusViewItem Status => Item.DataSync;

    [Fact]
    public async Task SendRecordsTimeAndTellsHowLongAgo()
    {
        // Pinning the clock makes the recorded send time equal now. Each loop step then moves the
        // clock forward, so 0 minutes gives "just now" and 1440 minutes gives "1 day ago".
        var now = DateTimeOffset.Now;
        ObservableClock.Override = () => now;
        Assert.Equal("Never sent", Status.SentAgoText);
        await SyncAsync(server.Url + "server");
        foreach (var (minutes, text) in new[] { (0, "Sent just now"), (1, "Sent 1 minute ago"), (5, "Sent 5 minutes ago"), (1440, "Sent 1 day ago") })
        {
            ObservableClock.Override = () => now.AddMinutes(minutes);
            Assert.Equal(text, Status.SentAgoText);
        }
        Assert.False(Item.IsSynchronizing());
    }

    [Theory]
    [InlineData(false, "Server.Unauthorized")]
    [InlineData(true, "Server.Unreachable")]
    public async Task FailedSendRecordsErrorWithCode(bool unreachable, string code)
    {
        // Port 1 on loopback gives the Server.Unreachable case. Either way, the exception the
        // service throws is the same instance the cache keeps.
        var thrown = await Assert.ThrowsAnyAsync<Exception>(() => SyncAsync(unreachable ? "http://127.0.0.1:1/server" : server.Url + "server", "wrong"));
        Assert.Same(thrown, Status.Error);
        Assert.Equal(code, ExceptionInfo.Create(Status.Error!).ErrorCodeInfo?.Code);
        // A failed send records no send time, so the text stays the same as before any sync.
        Assert.Equal("Never sent", Status.SentAgoText);
    }

    [Fact]
    public async Task VersionServiceAnswersNewestReleaseOrNull()
    {
        var settings = new DynamicSettings().Update("webClient.versionServiceUrl", server.Url + "version/");
        var client = new VersionServiceClient(new GlobalAppSettings { Defaults = settings });
        // A known product name gets the newest version and its download URL. An unknown name gets
        // null rather than an exception.
        var details = await client.GetLatestVersionNumberAsync("ManicTime/Client/Mac", "en-US", false, default);
        Assert.Equal(("99.0.0", "http://127.0.0.1:5080/download/mac"), (details?.Version, details?.DownloadUrl));
        Assert.Null(await client.GetLatestVersionNumberAsync("Unknown", "en-US", false, default));
    }
}
