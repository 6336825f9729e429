/*
 * Each test starts its own App in a new HOME and shapes the popup with deployment or user settings
 * JSON, then checks the printed views, windows and settings after commands. Commands include
 * togglePopover:, clicks and action selectors. The StandInServer fixture answers sync and version
 * requests. Server builds user settings that point at it. Synced and Shows poll with App.Until
 * because syncing and view updates finish later. Tests that pin ObservableClock reset it in
 * finally.
 */
using System.Diagnostics;
using Autofac;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Web.Localization;
using ManicTime.Mac;
using ManicTime.Mac.AppSettings;
using ManicTime.Mac.StartupServices.VersionCheck;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.Time;
using Tests.Client;

namespace Tests.Mac;

// The Mac client driven on its text screen. One collection: the screen and the clock are shared.
[Collection("ObservableClock")]
public class MacAppTests(StandInServer server) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Printed when the configuration wizard window opens.
    /// </summary>
    private const string Wizard = "== window ConfigurationWizardShellView";

    /// <summary>
    /// In the $$$ raw string only triple braces interpolate, so the JSON braces stay literal. The
    /// default password syncs; "wrong" makes the sync fail.
    /// </summary>
    private string Server(string password = "password") =>
        $$$"""{"server":{"credentials":{"type":"basic","userName":"user","password":"{{{password}}}"},"id":"s1","url":"{{{server.Url}}}server","environmentId":"env-1","deviceName":"Mac"}}""";

    /// <summary>
    /// Waits until the status cache no longer reports a running synchronization.
    /// </summary>
    private static void Synced(App app) =>
        App.Until(() => !app.Get<ServerStatusCache>().GetServerStatusViewItem(HardcodedWebClientTranslation.Instance).IsSynchronizing());

    /// <summary>
    /// Prints the screen again on each try until the text appears, so app.Text keeps growing while
    /// it waits.
    /// </summary>
    private static void Shows(App app, string text) => App.Until(() => app.Run("show").Contains(text));

    [Fact]
    public void StartOpensWizardWithoutLicenceAndPopupWithOne()
    {
        // Without a license, launch opens the wizard. The first App is disposed before the second
        // starts, and the second gets a new HOME with a saved trial.
        using (var first = new App(licensed: false))
            Assert.Contains(Wizard, first.Text);
        using var app = new App();
        Assert.DoesNotContain(Wizard, app.Text);
        // togglePopover: alternates, so the first call opens the popup and the second closes it.
        Assert.Contains("== popover MainMenuPopup", app.Run("togglePopover:"));
        Assert.Contains("== closed popover MainMenuPopup", app.Run("togglePopover:"));
    }

    [Fact]
    public void QuitFromPopupEndsProgram()
    {
        using var app = new App();
        // EndsWith shows that nothing is printed after termination.
        Assert.EndsWith("== closed popover MainMenuPopup\n== terminated\n", app.Run("togglePopover:", "OnQuit:"));
    }

    [Fact]
    public void McpSessionInitializesListsToolsAndEndsWithInput()
    {
        // Runs the client as its own process with --mcp and a new HOME, exchanging one JSON-RPC
        // message per line over stdin and stdout.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "MacClient.dll"), "--mcp"])
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.Environment["HOME"] = Directory.CreateTempSubdirectory("mac-").FullName;
        using var mcp = Process.Start(start)!;
        mcp.StandardInput.WriteLine("""{"jsonrpc":"2.0","id":1,"method":"initialize","params":{"protocolVersion":"2025-06-18","capabilities":{},"clientInfo":{"name":"t","version":"1"}}}""");
        Assert.Contains("\"serverInfo\"", mcp.StandardOutput.ReadLine());
        // The initialized notification has no id and gets no reply, so the next line read is the
        // tools/list answer with an empty tools array. Closing stdin must end the process within
        // 30 seconds.
        mcp.StandardInput.WriteLine("""{"jsonrpc":"2.0","method":"notifications/initialized"}""");
        mcp.StandardInput.WriteLine("""{"jsonrpc":"2.0","id":2,"method":"tools/list"}""");
        Assert.Contains("\"tools\":[]", mcp.StandardOutput.ReadLine());
        mcp.StandardInput.Close();
        Assert.True(mcp.WaitForExit(30000));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PopupShowsItemsPerLicenceServerAndSettings(bool licensed)
    {
        // The deployment JSON hides Preferences and the accessibility warning and turns off the
        // version check. With the check off, the version button shows plain text. A license plus
        // server settings gives "Server settings" and the send-now view. Without both, "Configure
        // server" is hidden and the configure-server view shows.
        using var app = new App(licensed, """{"general":{"allowEditSettings":false},"tracking":{"dontShowAccessibilityView":true},"automaticVersionCheck":{"enabled":false}}""",
            licensed ? Server() : null);
        var text = app.Run("togglePopover:");
        Assert.Contains("btnPreferences: NSMenuItem \"Preferences\" [hidden]", text);
        Assert.Contains("btnAssistiveNotEnabledWarning: NSButton \"Accessibility is not enabled\" [hidden]", text);
        Assert.Contains($"btnVersionInfo: NSButton \"{SystemInfo.Current.ApplicationVersion}\"\n", text);
        Assert.Contains(licensed ? "menuAbout: NSMenuItem \"About\"\n" : "menuAbout: NSMenuItem \"About\" [hidden]", text);
        Assert.Contains(licensed ? "\"Server settings\"\n" : "\"Configure server\" [hidden]", text);
        Assert.Contains(licensed ? "[SendNowViewController]" : "[ConfigureServerViewController]", text);
    }

    [Fact]
    public void OffTheRecordManualTimedAndUntilTomorrow()
    {
        using var app = new App();
        // Opening the off-the-record menu and choosing its state item goes off the record. The
        // button then reads "Go on the record", and clicking the button again goes back on.
        Assert.Contains("== menu", app.Run("togglePopover:", "click btnPopUpOffTheRecord", "click menuItemOffTheRecordState", "togglePopover:"));
        Shows(app, "\"Go on the record\"");
        app.Run("click btnPopUpOffTheRecord", "togglePopover:");
        Shows(app, "\"Go off the record\"");
        app.Run("OnOffTheRecordForFifteenMinutes:", "togglePopover:");
        Shows(app, "\"Go on the record\"");
        // The subscription starts during the 15-minute period. The clock is then pinned one second
        // before the next local midnight. The expected states are off, on after the click, off
        // after choosing until tomorrow, and on again when that period ends a second later.
        var states = new List<bool>();
        using var _ = app.Get<OffTheRecordStateUpdater>().Observe().Subscribe(s => states.Add(s.IsOffTheRecord));
        ObservableClock.Override = () => new DateTimeOffset(DateTime.Today.AddDays(1).AddSeconds(-1));
        try
        {
            app.Run("click btnPopUpOffTheRecord", "togglePopover:", "OnOffTheRecordUntilTomorrow:");
            App.Until(() => states.SequenceEqual([true, false, true, false]));
        }
        finally
        {
            ObservableClock.Override = null;
        }
    }

    [Fact]
    public void NewerReleaseMarksVersionButtonThatOpensDownload()
    {
        // Deployment settings point the version service at the fixture, and the version check runs
        // without a command, so the test waits for NewVersionDetails. The fixture reports 99.0.0,
        // which marks the button red and underlined; clicking the button opens the download URL.
        using var app = new App(deployment: $$$"""{"webClient":{"versionServiceUrl":"{{{server.Url}}}version/"}}""");
        App.Until(() => app.Get<VersionChecker>().NewVersionDetails != null);
        Assert.Contains("[underlined, red]", app.Run("togglePopover:"));
        Assert.Contains("open http://127.0.0.1:5080/download/mac", app.Run("click btnVersionInfo"));
    }

    [Fact]
    public void SuspendedAwayNotificationsResumeFromPopup()
    {
        // The suspension date is today's local date with no day-start shift. The popup offers to
        // enable notifications, and clicking clears the setting to "" and hides the button.
        var today = ObservableClock.Now.ToLocalDateOnly(TimeSpan.Zero).ToString("yyyy-MM-dd");
        using var app = new App(user: $$$"""{"awayNotification":{"suspendedForDate":"{{{today}}}"}}""");
        Assert.Contains("\"Enable away notifications\"\n", app.Run("togglePopover:", "click btnEnableAwayNotifications"));
        Assert.Equal("", app.Setting("awayNotification.suspendedForDate"));
        Assert.Contains("\"Enable away notifications\" [hidden]", app.Run("togglePopover:"));
    }

    [Fact]
    public void PopupOpensWindows()
    {
        using var app = new App();
        Assert.Contains("== window PreferencesView \"Preferences\"", app.Run("togglePopover:", "click menuPreferences"));
        Assert.Contains("== window NSWindow \"Export data\"", app.Run("togglePopover:", "click menuExport"));
        // The data folder opens as a file URI; the trailing slash makes it end in "/".
        Assert.Contains($"open {new Uri(app.DataDir + "/").AbsoluteUri}", app.Run("togglePopover:", "click menuOpenDataFolder"));
        var about = app.Run("togglePopover:", "click menuAbout");
        Assert.Contains("LicenseName: NSTextField \"Trial\"", about);
        Assert.Contains("License1_2: NSTextField \"30 days left\"", about);
        Assert.Contains(Wizard, app.Run("OnChangeLicense:"));
    }

    [Fact]
    public void AssistiveDontShowAgainSavesSetting()
    {
        using var app = new App();
        Assert.Contains("== window AssistiveView", app.Run("togglePopover:", "click btnAssistiveNotEnabledWarning"));
        // The setting is saved later than the click, so Until waits for it before the popup is
        // checked.
        app.Run("click cbDontShowAgain", "btnOnSkip:");
        App.Until(() => app.Setting("tracking.dontShowAccessibilityView") == "true");
        Assert.Contains("\"Accessibility is not enabled\" [hidden]", app.Run("togglePopover:"));
    }

    [Fact]
    public void SendNowSendsAndGoToServerOpensIt()
    {
        using var app = new App(user: Server());
        // Right after the click the sync is still running and the label still says "Never sent".
        // After Synced it reads "Sent just now".
        Assert.Contains("lblSentAt: NSTextField \"Never sent\"", app.Run("togglePopover:", "click SendNowButton"));
        Synced(app);
        Assert.Contains("lblSentAt: NSTextField \"Sent just now\"", app.Run("togglePopover:", "OnGoToServer:"));
        App.Until(() => app.Text.Contains($"open {server.Url}server"));
    }

    [Fact]
    public void WithoutServerConfigureServerOpensWizard()
    {
        using var app = new App();
        Assert.Contains("[ConfigureServerViewController]", app.Run("togglePopover:"));
        Assert.Contains(Wizard, app.Run("OnConfigureServerClick:"));
    }

    [Fact]
    public void SyncErrorShowsErrorButtonThatOpensHelp()
    {
        // The wrong password makes the sync fail. The popup then shows "Error syncing" and an
        // error details button that opens the error view.
        using var app = new App(user: Server("wrong"));
        app.Run("togglePopover:", "click SendNowButton");
        Synced(app);
        var text = app.Run("togglePopover:");
        Assert.Contains("lblSentAt: NSTextField \"Error syncing\"", text);
        Assert.Contains("btnSendDataError: NSButton \"Error details\"\n", text);
        Assert.Contains("[NiceErrorViewController]", app.Run("click btnSendDataError"));
    }

    [Theory]
    [InlineData("new@example.com", false, "new@example.com")]
    [InlineData("", false, "old@example.com")]
    [InlineData("new@example.com", true, "old@example.com")]
    public void SendErrorSavesReportAndRemembersEmail(string email, bool saveFails, string remembered)
    {
        // A new email replaces the remembered one, and an empty one keeps it. When saving fails,
        // the old one is kept.
        using var app = new App(user: """{"errorReports":{"email":"old@example.com"}}""");
        var reports = Path.Combine(app.DataDir, "ErrorReports");
        // A plain file at the ErrorReports path blocks the folder from being created, so the save
        // fails. On success, exactly one report file is written.
        if (saveFails)
            File.WriteAllText(reports, "");
        app.Get<ErrorService>().ShowError(new InvalidOperationException("boom"));
        Assert.Contains("tbEmail: NSTextField \"old@example.com\"", app.Text);
        app.Run($"type tbEmail {email}", "OnSend:");
        App.Until(() => app.Text.Contains("== closed window SendErrorView"));
        Assert.Equal(remembered, app.Setting("errorReports.email"));
        Assert.Equal(!saveFails, Directory.Exists(reports) && Directory.GetFiles(reports).Length == 1);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ErrorDialogCancelClosesAndExitsWhenAsked(bool exitOnClose)
    {
        using var app = new App();
        var exited = false;
        // ShowError goes through a separate container whose exit action sets exited. OnCancel
        // still reaches its window through the shared Screen. exitOnClose decides whether that
        // action runs.
        AppDelegate.BuildContainer(() => exited = true).Resolve<ErrorService>().ShowError(new Exception("boom"), exitOnClose);
        Assert.Contains("== closed window SendErrorView", app.Run("OnCancel:"));
        Assert.Equal(exitOnClose, exited);
    }

    [Fact]
    public void SettingsLayerDefaultsDeploymentFileAndRuntime()
    {
        using var app = new App();
        // Defaults put the data folder under the new HOME and give the version service URL.
        Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "Library", "Application Support", "ManicTime"), app.Setting("paths.dataDir"));
        Assert.Equal("http://127.0.0.1:5080/version/", app.Setting("webClient.versionServiceUrl"));
        var published = 0;
        using var _ = app.Get<ReadOnlyFileSettingsSource>().Subscribe(_ => published++);
        Assert.Contains("\"Preferences\"\n", app.Run("togglePopover:", "togglePopover:"));
        // Rewriting the deployment file makes the read-only file source publish once and hides
        // Preferences. The runtime source then sets allowEditSettings back to true, which shows
        // Preferences again.
        File.WriteAllText(Path.Combine(app.DataDir, "DeploymentSettings.json"), """{"general":{"allowEditSettings":false}}""");
        Assert.Contains("\"Preferences\" [hidden]", app.Run("togglePopover:", "togglePopover:", "togglePopover:"));
        Assert.Equal(1, published);
        app.Get<RuntimeSettingsSource>().Update("general.allowEditSettings", true);
        Assert.Contains("\"Preferences\"\n", app.Run("togglePopover:", "togglePopover:"));
    }
}
