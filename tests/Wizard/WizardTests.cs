/*
 * Drives the library's configuration controller without any UI. Each Page subclass wraps one
 * ConfigurationService configure/skip/confirm trio, reading the choices to feed from a shared
 * User. Open builds the service through StandIn, writes a known server, stores a trial outside
 * first run, and creates the controller with page factories in the shell's order. Step asks the
 * current view for the next step. It reports either the non-Next response or the page reached with
 * its buttons, so each test compares one string walk and then checks the saved settings.
 */
using Tests.Client;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using static ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationMode;
using static ManicTime.Client.ConfigurationWizard.ConfigurationSourceView.ConfigurationSource;

namespace Tests.Wizard;

using S = ConfigurationState;
using A = (ConfigurationState, ConfigurationButtons, ConfigurationResponseAction);

/// <summary>
/// Pages read these fields when called, not when built, so a test can change Source or Password
/// between steps.
/// </summary>
public class User(ConfigurationService service)
{
    public ConfigurationService Service = service;
    public ConfigurationSource Source;
    public CreateLicense License = CreateLicense.Trial;
    public string Password = "password";
}

// Pages call the service as the Mac client's do; a refused step throws.
public class Page(Func<S, Task<A>> configure, Func<S, bool> skip, Func<S, Task<S>> confirm) : IConfigurationView
{
    /// <summary>
    /// The skip decision uses the state returned by configure, not the incoming one.
    /// </summary>
    public async Task<ViewConfigurationResult> ConfigureAsync(S s, CancellationToken ct)
    {
        var (state, buttons, response) = await configure(s);
        return skip(state) ? ViewConfigurationResult.Skip : ViewConfigurationResult.LoadWithConfiguration(buttons, response);
    }

    public Task<S> ConfirmAsync(S s, CancellationToken ct) => confirm(s);

    /// <summary>
    /// Always throws. The generic return type lets it sit in an expression of any type, including
    /// the skip and confirm lambdas.
    /// </summary>
    public static T Refused<T>() => throw new TaskCanceledException();

    /// <summary>
    /// Wraps a value in a completed task.
    /// </summary>
    protected static Task<T> F<T>(T value) => Task.FromResult(value);
}

/// <summary>
/// A source predetermined by the state takes precedence over the User's choice.
/// </summary>
public class SourcePage(User u) : Page(s => F(u.Service.ConfigureConfigurationSourceView(s)), s => s.ConfigurationSourceViewPreferences.Skip,
    s => F(u.Service.ConfirmConfigurationSourceView(s, s.ConfigurationSourceViewPreferences.PredeterminedConfigurationSource ?? u.Source))),
    IConfigurationSourceConfigurationView;

/// <summary>
/// Never skips, and confirming always throws, so the cloud path cannot get past this page.
/// </summary>
public class CloudPage(User u) : Page(s => F(u.Service.ConfigureCredentialsView(s)), _ => false, _ => Refused<Task<S>>()),
    ICloudCredentialsConfigurationView;

/// <summary>
/// The user name is fixed as "user"; the password is read from User at confirm time.
/// </summary>
public class ServerPage(User u, string url) : Page(s => F(u.Service.ConfigureServerCredentialsView(s)),
    s => s.ServerCredentialsViewPreferences.Skip, s => u.Service.ConfirmServerCredentialsViewAsync(s, url, "user", u.Password, default)),
    IServerCredentialsConfigurationView;

/// <summary>
/// Skips only when no prompt is pending; any prompt makes the skip check throw.
/// </summary>
public class DevicePage(User u) : Page(s => u.Service.ConfigureDeviceSelectionViewAsync(false, s, default),
    s => s.DeviceSelectionViewPreferences is { ShowPrompt: null } p ? p.Skip : Refused<bool>(),
    s => F(u.Service.ConfirmDeviceSelectionView(s, false, null, s.DeviceSelectionViewPreferences))), IDeviceSelectionConfigurationView;

/// <summary>
/// Confirming publishes every available timeline, with the two flags passed as true and false.
/// </summary>
public class PublishPage(User u) : Page(s => u.Service.ConfigurePublishSettingsViewAsync(s, default), s => s.PublishSettingsViewPreferences.Skip,
    s => F(u.Service.ConfirmPublishSettingsView(s, s.PublishSettingsViewPreferences.AvailableTimelines.ToArray(), true, false))),
    IPublishSettingsConfigurationView
{
    /// <summary>
    /// First_run_with_a_server_saves_it sets this to ShowEditServer before a Cancel step, which
    /// then lands on the server page.
    /// </summary>
    public ConfigurationResponseAction? CustomResponseAction { get; set; }
}

/// <summary>
/// ConfirmLocalLicenseView returns a pair; a step succeeds only when its second item is null.
/// </summary>
public class LicensePage(User u) : Page(s => F(u.Service.ConfigureLocalLicenseView(s)), s => s.LocalLicenseViewPreferences.Skip,
    s => u.Service.ConfirmLocalLicenseView(s, u.License) is (var state, null) ? F(state) : Refused<Task<S>>()),
    ILocalLicenseConfigurationView;

/// <summary>
/// A license error makes the skip check throw. Confirming returns the state unchanged.
/// </summary>
public class FinishPage(User u) : Page(s => u.Service.ConfigureFinishConfigurationViewAsync(s, default),
    s => s.FinishViewPreferences is { LicenseError: null } p ? p.Skip : Refused<bool>(), F), IFinishConfigurationView;

public sealed class WizardTests(StandInServer server) : IClassFixture<StandInServer>
{
    private (ConfigurationService Service, LicenseStore Store, GlobalAppSettings Settings) _env;
    /// <summary>
    /// Replaced by each Step together with _page.
    /// </summary>
    private ConfigurationControllerState _wizard;
    private IConfigurationView _page;
    private User _user;

    // Server configured; a trial past the first run.
    private async Task Open(ConfigurationMode mode)
    {
        _env = server.Create("Test Mac");
        using (var updater = await _env.Settings.GetUpdaterAsync())
        {
            // Gives the service a known server with id "s1", which Each_mode_walks_its_pages
            // checks survives or not.
            foreach (var (key, value) in new[] { ("id", "s1"), ("url", server.Url + "server"), ("credentials.userName", "user"), ("credentials.password", "password") })
                updater.Update("server." + key, value);
            await updater.CommitAsync();
        }
        // Outside first run a trial already exists, as it would after an earlier run.
        if (mode != FirstRun)
            _env.Store.Save(_env.Store.Create(CreateLicense.Trial));
        var u = _user = new User(_env.Service);
        // In the shell's order.
        _wizard = ConfigurationControllerState.Create(_env.Service.InitializeState(mode, default),
            [() => new SourcePage(u), () => new LicensePage(u), () => new CloudPage(u), () => new DevicePage(u), () => new PublishPage(u),
                () => new ServerPage(u, server.Url + "server"), () => new FinishPage(u)]);
    }

    /// <summary>
    /// Page names lose their last four characters, so LicensePage prints as "License". For example,
    /// Next reaching the license page with NextCancel buttons gives "License NextCancel
    /// LicenseOnServerIsInvalid". A non-Next response prints alone, such as "Finish" or "Cancel".
    /// </summary>
    private async Task<string> Step(ConfigurationRequestAction action = ConfigurationRequestAction.NextStep)
    {
        (var response, _page, _wizard) = await _wizard.CurrentView.OnRequestNextStepAsync(action);
        return response != ConfigurationResponseAction.Next ? $"{response}"
            : $"{_page.GetType().Name[..^4]} {_wizard.ButtonConfiguration}{(_page is LicensePage ? " " + _wizard.State.LocalLicenseViewPreferences.Message : "")}";
    }

    [Theory]
    [InlineData(FirstRun, Local, false, "Source NextCloseWindow, License NextCloseWindow None, Finish OkHidden, Finish")]
    [InlineData(FirstRun, Web, true, "Source NextCloseWindow, Cloud NextCloseWindow, Cloud NextCloseWindow, Cancel")]
    [InlineData(EditLicense, null, true, "License OkCancel LicenseOnServerIsInvalid, Finish")]
    [InlineData(SetupLocalForExistingServer, null, true, "License NextCancel LicenseOnServerIsInvalid, Finish OkHidden, Finish")]
    [InlineData(SetupLocalOrServer, Local, false, "Source NextCancel, Finish OkHidden, Finish")]
    public async Task Each_mode_walks_its_pages(ConfigurationMode mode, ConfigurationSource source, bool serverKept, string walk)
    {
        await Open(mode);
        _user.Source = source;
        // A refused step (same page again) gets Cancel.
        var steps = new List<string> { await Step() };
        // Page results contain a space, so the loop stops at the first bare response. In the Web
        // case "Cloud NextCloseWindow" appears twice, so the next request is Cancel, which yields
        // "Cancel".
        while (steps[^1].Contains(' '))
            steps.Add(await Step(steps is [.., var a, var b] && a == b ? ConfigurationRequestAction.Cancel : default));
        Assert.Equal(walk, string.Join(", ", steps));
        // True when server.id is still "s1" after the walk.
        Assert.Equal(serverKept, _env.Settings.GetSnapshot().Get("server.id") == "s1");
    }

    [Fact]
    public async Task First_run_with_a_server_saves_it()
    {
        await Open(FirstRun);
        _user.Source = Server;
        // With the wrong password the server page comes back once more before the password is
        // corrected.
        _user.Password = "wrong";
        Assert.Equal("Source NextCloseWindow, Server NextCloseWindow, Server NextCloseWindow", string.Join(", ", [await Step(), await Step(), await Step()]));
        _user.Password = "password";
        Assert.Equal("Device NextCloseWindow, Publish NextCloseWindow", string.Join(", ", [await Step(), await Step()]));
        var (devices, publish) = (_wizard.State.DeviceSelectionViewPreferences, _wizard.State.PublishSettingsViewPreferences);
        Assert.Equal(("Office Mac", 3, true, true), (Assert.Single(devices.Environments).DisplayName, publish.AvailableTimelines.Count(),
            publish.ShowPublishScreenshots, publish.ShowTagMergeWarning));
        ((PublishPage)_page).CustomResponseAction = ConfigurationResponseAction.ShowEditServer;
        // After the Cancel the walk revisits the server, device and publish pages. The server's
        // license is invalid, so the license page follows before Finish.
        Assert.Equal("Server NextCloseWindow, Device NextCloseWindow, Publish NextCloseWindow, License NextCloseWindow LicenseOnServerIsInvalid, Finish OkHidden, Finish",
            string.Join(", ", [await Step(ConfigurationRequestAction.Cancel), await Step(), await Step(), await Step(), await Step(), await Step()]));
        var saved = _env.Settings.GetSnapshot();
        // The device name "Test Mac" was set when StandIn created the settings.
        Assert.Equal((server.Url + "server", "Test Mac", "true", LicenseType.Trial), (saved.Get("server.url"), saved.Get("server.deviceName"),
            saved.Get("server.publishScreenshots"), _env.Store.Get()!.LicenseType));
        Assert.Contains("ManicTime/Tags", saved.Get("server.publishTimelines"));
    }

    [Theory]
    [InlineData("wrong", "server", "Server.Unauthorized")]
    [InlineData("password", "nothing", "Server.Unreachable")]
    public async Task Server_errors_carry_their_code(string password, string path, string code) => Assert.Equal(code, ExceptionInfo.Create(
        await Assert.ThrowsAnyAsync<Exception>(() => new TestServerConnection().TestAsync(server.Url + path, "user", password, default))).ErrorCodeInfo!.Code);
}
