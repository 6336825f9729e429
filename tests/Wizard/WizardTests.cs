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
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using S = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationState;
using A = (ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationState State,
    ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationButtons B,
    ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationResponseAction R);

namespace Tests.Wizard;

// What the user does on the pages.
public class User(ConfigurationService service)
{
    public ConfigurationService Service = service;
    public ConfigurationSource Source;
    public CreateLicense License = CreateLicense.Trial;
    public string Password = "password";
}

// The pages, doing what the Mac client's pages do with the service; a refused step throws to stay.
public abstract class Page(User u) : IConfigurationView
{
    protected readonly User U = u;
    protected readonly ConfigurationService Cs = u.Service;
    public ConfigurationButtons Buttons;

    public async Task<ViewConfigurationResult> ConfigureAsync(S s, CancellationToken ct)
    {
        var (state, buttons, response) = await Configure(s);
        Buttons = buttons;
        return Skip(state) ? ViewConfigurationResult.Skip : ViewConfigurationResult.LoadWithConfiguration(buttons, response);
    }

    protected abstract Task<A> Configure(S s);

    protected virtual bool Skip(S s) => false;

    public abstract Task<S> ConfirmAsync(S s, CancellationToken ct);

    protected static T Refused<T>() => throw new TaskCanceledException();
}

public class SourcePage(User u) : Page(u), IConfigurationSourceConfigurationView
{
    protected override Task<A> Configure(S s) => Task.FromResult(Cs.ConfigureConfigurationSourceView(s));
    protected override bool Skip(S s) => s.ConfigurationSourceViewPreferences.Skip;
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) =>
        Task.FromResult(Cs.ConfirmConfigurationSourceView(s, s.ConfigurationSourceViewPreferences.PredeterminedConfigurationSource ?? U.Source));
}

public class CloudPage(User u) : Page(u), ICloudCredentialsConfigurationView
{
    protected override Task<A> Configure(S s) => Task.FromResult(Cs.ConfigureCredentialsView(s));
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) => Refused<Task<S>>();
}

public class ServerPage(User u, string url) : Page(u), IServerCredentialsConfigurationView
{
    protected override Task<A> Configure(S s) => Task.FromResult(Cs.ConfigureServerCredentialsView(s));
    protected override bool Skip(S s) => s.ServerCredentialsViewPreferences.Skip;
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) => Cs.ConfirmServerCredentialsViewAsync(s, url, "user", U.Password, ct);
}

public class DevicePage(User u) : Page(u), IDeviceSelectionConfigurationView
{
    protected override Task<A> Configure(S s) => Cs.ConfigureDeviceSelectionViewAsync(false, s, default);
    protected override bool Skip(S s) => s.DeviceSelectionViewPreferences.ShowPrompt == null ? s.DeviceSelectionViewPreferences.Skip : Refused<bool>();
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) =>
        Task.FromResult(Cs.ConfirmDeviceSelectionView(s, false, null, s.DeviceSelectionViewPreferences));
}

public class PublishPage(User u) : Page(u), IPublishSettingsConfigurationView
{
    public ConfigurationResponseAction? CustomResponseAction { get; set; }
    protected override Task<A> Configure(S s) => Cs.ConfigurePublishSettingsViewAsync(s, default);
    protected override bool Skip(S s) => s.PublishSettingsViewPreferences.Skip;
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) =>
        Task.FromResult(Cs.ConfirmPublishSettingsView(s, s.PublishSettingsViewPreferences.AvailableTimelines.ToArray(), true, false));
}

public class LicensePage(User u) : Page(u), ILocalLicenseConfigurationView
{
    protected override Task<A> Configure(S s) => Task.FromResult(Cs.ConfigureLocalLicenseView(s));
    protected override bool Skip(S s) => s.LocalLicenseViewPreferences.Skip;
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) =>
        Cs.ConfirmLocalLicenseView(s, U.License) is (var state, null) ? Task.FromResult(state) : Refused<Task<S>>();
}

public class FinishPage(User u) : Page(u), IFinishConfigurationView
{
    protected override async Task<A> Configure(S s) =>
        await Cs.ConfigureFinishConfigurationViewAsync(s, default) is var a && a.State.FinishViewPreferences.LicenseError == null ? a : Refused<A>();
    protected override bool Skip(S s) => s.FinishViewPreferences.Skip;
    public override Task<S> ConfirmAsync(S s, CancellationToken ct) => Task.FromResult(s);
}

public sealed class WizardTests(StandIn server) : IClassFixture<StandIn>
{
    private (ConfigurationService Service, LicenseStore Store, Oblatix.ManicTime.Shared.AppSettings.GlobalAppSettings Settings) _env;
    private ConfigurationControllerState _wizard;
    private IConfigurationView _page;
    private User _user;

    private async Task Open(ConfigurationMode mode, bool licensed = false, bool configured = false)
    {
        _env = server.Create("Test Mac");
        using (var user = await _env.Settings.GetUpdaterAsync())
        {
            foreach (var (key, value) in configured ? new[] { ("id", "s1"), ("url", server.Url + "/server"), ("credentials.userName", "user"), ("credentials.password", "password") } : [])
                user.Update("server." + key, value);
            await user.CommitAsync();
        }
        if (licensed)
            _env.Store.Save(_env.Store.Create(CreateLicense.Trial));
        var u = _user = new User(_env.Service);
        // In the shell's order.
        _wizard = ConfigurationControllerState.Create(_env.Service.InitializeState(mode, ConfigurationOpenReason.Default),
            [() => new SourcePage(u), () => new LicensePage(u), () => new CloudPage(u), () => new DevicePage(u), () => new PublishPage(u),
                () => new ServerPage(u, server.Url + "/server"), () => new FinishPage(u)]);
    }

    private async Task<string> Step(ConfigurationRequestAction action = ConfigurationRequestAction.NextStep)
    {
        (var response, _page, _wizard) = await _wizard.CurrentView.OnRequestNextStepAsync(action);
        return response != ConfigurationResponseAction.Next ? $"{response}"
            : $"{_page.GetType().Name[..^4]} {_wizard.ButtonConfiguration}" + (_page is LicensePage ? $" {_wizard.State.LocalLicenseViewPreferences.Message}" : "");
    }

    // Next until the wizard ends; a refused step (same page again) is answered with Cancel.
    private async Task<string> Walk(ConfigurationSource source)
    {
        _user.Source = source;
        var steps = new List<string> { await Step() };
        while (steps[^1].Contains(' '))
            steps.Add(await Step(steps.Count > 1 && steps[^1] == steps[^2] ? ConfigurationRequestAction.Cancel : ConfigurationRequestAction.NextStep));
        return string.Join(", ", steps);
    }

    [Theory]
    [InlineData(ConfigurationMode.FirstRun, ConfigurationSource.Local, false, "Source NextCloseWindow, License NextCloseWindow None, Finish OkHidden, Finish")]
    [InlineData(ConfigurationMode.FirstRun, ConfigurationSource.Web, true, "Source NextCloseWindow, Cloud NextCloseWindow, Cloud NextCloseWindow, Cancel")]
    [InlineData(ConfigurationMode.EditLicense, null, true, "License OkCancel LicenseOnServerIsInvalid, Finish")]
    [InlineData(ConfigurationMode.SetupLocalForExistingServer, null, true, "License NextCancel LicenseOnServerIsInvalid, Finish OkHidden, Finish")]
    [InlineData(ConfigurationMode.SetupLocalOrServer, ConfigurationSource.Local, false, "Source NextCancel, Finish OkHidden, Finish")]
    public async Task Each_mode_walks_its_pages(ConfigurationMode mode, ConfigurationSource source, bool serverKept, string walk)
    {
        await Open(mode, mode != ConfigurationMode.FirstRun, configured: true);
        Assert.Equal(walk, await Walk(source));
        Assert.Equal(serverKept, _env.Settings.GetSnapshot().Get("server.id") == "s1");
    }

    [Fact]
    public async Task First_run_with_a_server_tests_it_and_saves_device_and_publish_settings()
    {
        await Open(ConfigurationMode.FirstRun);
        await Step();
        _user.Source = ConfigurationSource.Server;
        _user.Password = "wrong";
        Assert.Equal("Server NextCloseWindow", await Step());
        Assert.Equal("Server NextCloseWindow", await Step());
        _user.Password = "password";
        Assert.Equal("Device NextCloseWindow", await Step());
        Assert.Equal("Office Mac", Assert.Single(_wizard.State.DeviceSelectionViewPreferences.Environments).DisplayName);
        Assert.Equal("Publish NextCloseWindow", await Step());
        var publish = _wizard.State.PublishSettingsViewPreferences;
        Assert.Equal((3, true, true), (publish.AvailableTimelines.Count(), publish.ShowPublishScreenshots, publish.ShowTagMergeWarning));
        ((PublishPage)_page).CustomResponseAction = ConfigurationResponseAction.ShowEditServer;
        Assert.Equal("Server NextCloseWindow", await Step(ConfigurationRequestAction.Cancel));
        Assert.Equal("Device NextCloseWindow, Publish NextCloseWindow, License NextCloseWindow LicenseOnServerIsInvalid, Finish OkHidden, Finish",
            string.Join(", ", [await Step(), await Step(), await Step(), await Step(), await Step()]));
        var saved = _env.Settings.GetSnapshot();
        Assert.Equal((server.Url + "/server", "Test Mac", "true"), (saved.Get("server.url"), saved.Get("server.deviceName"), saved.Get("server.publishScreenshots")));
        Assert.Contains("ManicTime/Tags", saved.Get("server.publishTimelines"));
        Assert.Equal(LicenseType.Trial, _env.Store.Get()!.LicenseType);
    }

    [Theory]
    [InlineData("wrong", "/server", "Server.Unauthorized")]
    [InlineData("password", "/nothing", "Server.Unreachable")]
    public async Task Server_credentials_errors_carry_their_code(string password, string path, string code)
    {
        await Open(ConfigurationMode.FirstRun);
        var e = await Assert.ThrowsAnyAsync<Exception>(() =>
            _env.Service.ConfirmServerCredentialsViewAsync(_wizard.State, server.Url + path, "user", password, default));
        Assert.Equal(code, Oblatix.ManicTime.Shared.ExceptionInfo.Create(e).ErrorCodeInfo!.Code);
    }

    [Theory]
    [InlineData("Home Mac", DeviceSelectionDialogPrompt.DeviceExists, null)]
    [InlineData("Office Mac", DeviceSelectionDialogPrompt.DeviceAlreadyPublished, "env-1")]
    public async Task A_device_of_the_same_name_prompts_and_is_taken_over_once_acknowledged(string device, DeviceSelectionDialogPrompt prompt, string? takeover)
    {
        var service = server.Create(device).Service;
        var state = service.ConfirmConfigurationSourceView(service.InitializeState(ConfigurationMode.FirstRun, default), ConfigurationSource.Server);
        await service.ConfirmServerCredentialsViewAsync(state, server.Url + "/server", "user", "password", default);
        Assert.Equal(prompt, (await service.ConfigureDeviceSelectionViewAsync(false, state, default)).State.DeviceSelectionViewPreferences.ShowPrompt);
        Assert.Equal(takeover != null, (await service.ConfigureDeviceSelectionViewAsync(true, state, default)).State.DeviceSelectionViewPreferences.Skip);
        Assert.Equal(takeover, state.TakeoverEnvironmentId);
    }
}
