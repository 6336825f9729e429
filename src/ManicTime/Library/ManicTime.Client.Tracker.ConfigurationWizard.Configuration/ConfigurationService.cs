/*
 * Runs a setup wizard over one mutable ConfigurationState. InitializeState seeds the state from
 * the saved server settings. Each page then gets a Configure call, which fills that page's
 * preferences and returns the state with its buttons and next action, and a Confirm call, which
 * stores the user's choice. Every server query goes through GetAsync with the URL, user name and
 * password that ConfirmServerCredentialsViewAsync stored, so that page must come before the device
 * and publish pages. The finish page saves the licence and server settings in one committed
 * update, and only while some licence stays valid.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

using Answer = (ConfigurationState State, ConfigurationButtons Buttons, ConfigurationResponseAction Response);
using Context = ConfigurationSourceViewPreferences.ConfigurationSourceContext;
using Message = LocalLicenseViewPreferences.LocalLicenseMessage;

// The wizard's rules: Configure… sets a page's preferences in the state and answers its buttons and the
// response of its positive button; Confirm… takes the page's choice.
public class ConfigurationService(
    GlobalAppSettings settings, ILR lr, ILU lu, TestServerConnection server, CloudLicenseService cloudLicenseService)
{
    public ConfigurationState InitializeState(ConfigurationMode mode, ConfigurationOpenReason reason)
    {
        var snapshot = settings.GetSnapshot();
        var configured = snapshot.GetServer();
        // User name and password are filled in only for basic credentials, so a cloud server
        // leaves them null.
        var basic = configured?.Credentials as ServerBasicCredentials;
        // DeviceName falls back to the machine name when server.deviceName is missing or empty.
        // GetServer, by contrast, keeps it null.
        return new ConfigurationState(mode, reason)
        {
            CurrentLicense = lr.Get(), ServerId = configured?.Id, ServerUrl = configured?.Url, UserName = basic?.UserName,
            Password = basic?.Password, EnvironmentId = configured?.EnvironmentId,
            DeviceName = snapshot.Get("server.deviceName") is { Length: > 0 } name ? name : Environment.MachineName
        };
    }

    public Answer ConfigureConfigurationSourceView(ConfigurationState state)
    {
        // When the run does not change server, the source is preset to Local. Otherwise no source
        // is preset.
        ConfigurationSource? preset = state.ChangesServer ? null : ConfigurationSource.Local;
        // Only a first run with a trial at zero days left gets TrialEnded, and any other first run
        // gets FirstTime. Every other mode gets Change. For example, a trial with 3 days left on
        // first run gives FirstTime.
        var context = state.Mode != ConfigurationMode.FirstRun ? Context.Change
            : state.CurrentLicense is { LicenseType: LicenseType.Trial, TrialDaysLeft: 0 } ? Context.TrialEnded : Context.FirstTime;
        // Local use is offered when leaving a server.
        state.ConfigurationSourceViewPreferences = new(context, preset != null, preset, false, false,
            state.Mode == ConfigurationMode.SetupLocalOrServer && state.ServerId == null);
        return Next(state);
    }

    public ConfigurationState ConfirmConfigurationSourceView(ConfigurationState state, ConfigurationSource source)
    {
        state.Source = source;
        return state;
    }

    /// <summary>
    /// The credentials page needs no preferences, so it only gets the mode's buttons.
    /// </summary>
    public Answer ConfigureCredentialsView(ConfigurationState state) => Next(state);

    public async Task<ConfigurationState> ConfirmCloudCredentialsViewAsync(ConfigurationState state, CloudAuthorizationData data, CancellationToken ct)
    {
        // The cloud sign-in sets License, which the licence and finish pages prefer over
        // CurrentLicense.
        state.License = await cloudLicenseService.GetSubscriptionLicenseAsync(data, ct).ConfigureAwait(false);
        return state;
    }

    public Answer ConfigureServerCredentialsView(ConfigurationState state)
    {
        state.ServerCredentialsViewPreferences = new(!state.NewServer, state.ServerUrl, state.UserName);
        return Next(state);
    }

    public async Task<ConfigurationState> ConfirmServerCredentialsViewAsync(
        ConfigurationState state, string url, string userName, string password, CancellationToken ct)
    {
        // The connection is tested before anything is stored. A failing test throws to the caller
        // and leaves the state untouched.
        await server.TestAsync(url, userName, password, ct).ConfigureAwait(false);
        // Trailing slashes are trimmed, so a URL that differs only by a final slash counts as the
        // same server below.
        url = url.TrimEnd('/');
        // A different server clears the server id, the device to take over and the chosen
        // timelines, because they belonged to the old server. ServerLicenseValid is reset in every
        // case, so the publish page fetches the licence again.
        if (url != state.ServerUrl)
            (state.ServerId, state.TakeoverEnvironmentId, state.PublishTimelines) = (null, null, null);
        (state.ServerUrl, state.UserName, state.Password, state.ServerLicenseValid) = (url, userName, password, null);
        return state;
    }

    // Another device of this name on the server: without data DeviceExists; with data DeviceAlreadyPublished,
    // taken over once acknowledged.
    public async Task<Answer> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, ConfigurationState state, CancellationToken ct)
    {
        // There is nothing to choose when the run keeps its server or a takeover is already
        // settled, so the page gets fixed defaults.
        if (!state.NewServer || state.TakeoverEnvironmentId != null)
        {
            state.DeviceSelectionViewPreferences = new(true, [], false, null);
            return Next(state);
        }
        var all = await GetAsync<Device[]>(state, "api/environments", ct).ConfigureAwait(false);
        // Only environments with a last update time count as published and are offered to pick.
        var published = all.Where(e => e.LastUpdateTime != null)
            .Select(e => new ServerEnvironment(e.EnvironmentId, e.DisplayName, e.LastUpdateTime!.Value)).ToArray();
        // The device's own entry is matched by stored environment id first, then by display name
        // ignoring case. A renamed device is therefore still found by its id.
        var own = all.FirstOrDefault(e => e.EnvironmentId == state.EnvironmentId)
                  ?? all.FirstOrDefault(e => string.Equals(e.DisplayName, state.DeviceName, StringComparison.OrdinalIgnoreCase));
        // A name match with another id and no updates gives DeviceExists. With updates it gives
        // DeviceAlreadyPublished until acknowledgeTakeoverPrompt is true, and then no prompt. A
        // match on the own id never prompts.
        DeviceSelectionDialogPrompt? prompt = own == null || own.EnvironmentId == state.EnvironmentId ? null
            : own.LastUpdateTime == null ? DeviceSelectionDialogPrompt.DeviceExists
            : acknowledgeTakeoverPrompt ? null : DeviceSelectionDialogPrompt.DeviceAlreadyPublished;
        // A takeover is recorded for any match without a pending prompt. That covers the own-id
        // match and an acknowledged published device, but not DeviceExists.
        if (own != null && prompt == null)
            state.TakeoverEnvironmentId = own.EnvironmentId;
        state.DeviceSelectionViewPreferences = new(state.TakeoverEnvironmentId != null, published, published.Length > 0, prompt);
        return Next(state);
    }

    public ConfigurationState ConfirmDeviceSelectionView(
        ConfigurationState state, bool acknowledgeTakeover, string? environmentId, DeviceSelectionViewPreferences preferences)
    {
        // Only a new server has a device choice, so for other runs the page's input is ignored.
        if (!state.NewServer)
            return state;
        // Picking an existing environment without acknowledgement returns early with the prompt
        // flag set. The page then asks, and is confirmed again.
        state.DeviceSelectionViewPreferences = preferences with { ShowTakeoverPromptOnConfirm = environmentId != null && !acknowledgeTakeover };
        if (state.DeviceSelectionViewPreferences.ShowTakeoverPromptOnConfirm)
            return state;
        // The tag merge warning survives only when neither a picked nor a taken-over environment
        // exists and the page offered the warning.
        state.TagMergeWarning = environmentId == null && state.TakeoverEnvironmentId == null && preferences.ShowTagMergeWarning;
        // The environment id comes from the picked environment, else the pending takeover, else a
        // new GUID written as 32 hex digits without hyphens.
        state.EnvironmentId = environmentId ?? state.TakeoverEnvironmentId ?? Guid.NewGuid().ToString("N");
        // A picked environment lends its display name as the device name. First throws if the id
        // is not among the page's environments.
        if (environmentId != null)
            state.DeviceName = preferences.Environments.First(e => e.EnvironmentId == environmentId).DisplayName;
        return state;
    }

    public async Task<Answer> ConfigurePublishSettingsViewAsync(ConfigurationState state, CancellationToken ct)
    {
        // The server licence is fetched once per set of credentials, since it stays set until
        // ConfirmServerCredentialsViewAsync resets it to null. An InvalidOperationException from
        // the request is recorded as an invalid licence, and other exceptions propagate.
        if (state.HasServer && state.ServerLicenseValid == null)
        {
            try
            {
                state.ServerLicenseValid = (await GetAsync<ServerLicense>(state, "api/license", ct).ConfigureAwait(false)).Valid;
            }
            catch (InvalidOperationException)
            {
                state.ServerLicenseValid = false;
            }
        }
        // A run that keeps its server does not choose publish settings, so the page gets fixed
        // defaults.
        if (!state.NewServer)
        {
            state.PublishSettingsViewPreferences = new(true, [], [], false, false, false, false, false);
            return Next(state);
        }
        var timelines = await GetAsync<SettingsServerTimeline[]>(state, "api/timelines", ct).ConfigureAwait(false);
        // The screenshots timeline is dropped from the list. Whether one was dropped
        // (available.Length < timelines.Length) is passed on separately.
        var available = timelines.Where(t => t.SchemaName != "ManicTime/Screenshots").ToArray();
        // Earlier chosen timelines are preselected. With none chosen yet, every available timeline
        // is preselected.
        state.PublishSettingsViewPreferences = new(false, available, (state.PublishTimelines ?? available).Select(t => t.SchemaName),
            state.PublishScreenshots, available.Length < timelines.Length, state.TagMergeWarning,
            settings.GetSnapshot().GetGeneralAllowEditSettings(), true);
        return Next(state);
    }

    public ConfigurationState ConfirmPublishSettingsView(
        ConfigurationState state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool requireTimeline)
    {
        if (!state.NewServer)
            return state;
        // An empty choice throws only when the page requires a timeline, and it leaves the state
        // unchanged.
        if (requireTimeline && timelines.Length == 0)
            throw new ArgumentException("No timeline chosen.");
        state.PublishTimelines = timelines;
        // Screenshots are published only when the page offered them, whatever the caller passed.
        state.PublishScreenshots = publishScreenshots && state.PublishSettingsViewPreferences.ShowPublishScreenshots;
        return state;
    }

    // Skipped for the cloud and, when setting up, while a licence (local or the server's) is valid.
    public Answer ConfigureLocalLicenseView(ConfigurationState state)
    {
        // A licence obtained during this run takes precedence over the one the run started with.
        var license = state.License ?? state.CurrentLicense;
        var valid = License.StatusOf(license).IsValid();
        var serverValid = state.HasServer && state.ServerLicenseValid == true;
        // With a server, the message only reports on the server licence. Without one, a trial with
        // 1 to 7 days left warns: 3 days gives TrialWillExpireSoon, while 0 or 8 days gives None.
        var message = state.HasServer ? serverValid ? Message.LicenseOnServerCantBeChanged : Message.LicenseOnServerIsInvalid
            : license is { LicenseType: LicenseType.Trial, TrialDaysLeft: > 0 and <= 7 } ? Message.TrialWillExpireSoon : Message.None;
        // The web source always skips this page. A server change also skips it when either the
        // server licence or the local licence is valid.
        var skip = state.Source == ConfigurationSource.Web || state.ChangesServer && (serverValid || valid);
        state.LocalLicenseViewPreferences = new(skip, license, message, !serverValid, valid);
        return Next(state);
    }

    public (ConfigurationState, LicenseError?) ConfirmLocalLicenseView(ConfigurationState state, CreateLicense license)
    {
        var preferences = state.LocalLicenseViewPreferences;
        try
        {
            // A licence is created when the page was shown and allows changing, or whenever a
            // predetermined licence is set, even on a skipped page, because && binds tighter than
            // ||.
            if (!preferences.Skip && preferences.CanChangeLicense || preferences.PredeterminedLicense != null)
                state.License = lu.Create(license);
            return (state, null);
        }
        catch (LicenseException e)
        {
            // A licence failure comes back beside the unchanged state instead of being thrown, so
            // the page can show it.
            return (state, e.Error);
        }
    }

    // Saves the run unless no valid licence would be left (LicenseError).
    public async Task<Answer> ConfigureFinishConfigurationViewAsync(ConfigurationState state, CancellationToken ct)
    {
        var license = state.License ?? state.CurrentLicense;
        // A valid server licence or a valid local licence lets the run finish. Otherwise no
        // licence gives CannotActivate and an invalid one gives TemporaryLicenseExpired, and
        // nothing is saved.
        LicenseError? error = state.HasServer && state.ServerLicenseValid == true || License.StatusOf(license).IsValid() ? null
            : license == null ? LicenseError.CannotActivate : LicenseError.TemporaryLicenseExpired;
        state.FinishViewPreferences = new(state.Mode == ConfigurationMode.EditLicense, error);
        if (error == null)
            await SaveAsync(state).ConfigureAwait(false);
        // The answer is Finish with hidden OK either way. A blocking error travels only in
        // FinishViewPreferences.
        return (state, ConfigurationButtons.OkHidden, ConfigurationResponseAction.Finish);
    }

    private async Task SaveAsync(ConfigurationState state)
    {
        // The licence is saved even when the server settings stay as they are.
        if (state.License != null)
            lu.Save(state.License);
        if (!state.ChangesServer)
            return;
        // The updater is disposed when the method returns, after CommitAsync.
        using var updater = await settings.GetUpdaterAsync().ConfigureAwait(false);
        // Local use and the cloud need no data server.
        updater.Update("server.id", state.NewServer ? state.ServerId ?? Guid.NewGuid().ToString("N") : "");
        // Leaving a server writes an empty server.id, which GetServer reads as no server, and a
        // new server without an id gets a new GUID. A new server also writes its URL, basic
        // credentials, device and choices under server.*. Timelines are stored as schema names,
        // and none chosen is stored as an empty array.
        if (state.NewServer)
        {
            foreach (var (key, value) in new (string, object)[]
                     {
                         ("url", state.ServerUrl!), ("credentials.type", "basic"), ("credentials.userName", state.UserName!),
                         ("credentials.password", state.Password!), ("environmentId", state.EnvironmentId!), ("deviceName", state.DeviceName!),
                         ("publishTimelines", (state.PublishTimelines ?? []).Select(t => t.SchemaName).ToArray()),
                         ("publishScreenshots", state.PublishScreenshots)
                     })
                updater.Update("server." + key, value);
        }
        await updater.CommitAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Every server request reuses the stored URL, user name and password, so
    /// ConfirmServerCredentialsViewAsync must have set them first.
    /// </summary>
    private Task<T> GetAsync<T>(ConfigurationState state, string path, CancellationToken ct) =>
        server.GetAsync<T>(state.ServerUrl!, state.UserName!, state.Password!, path, ct);

    /// <summary>
    /// Buttons depend on the mode only: FirstRun gives NextCloseWindow, EditLicense gives OkCancel,
    /// and every other mode gives NextCancel.
    /// </summary>
    private static Answer Next(ConfigurationState state) => (state, state.Mode switch
    {
        ConfigurationMode.FirstRun => ConfigurationButtons.NextCloseWindow,
        ConfigurationMode.EditLicense => ConfigurationButtons.OkCancel,
        _ => ConfigurationButtons.NextCancel
    }, ConfigurationResponseAction.Next);

    /// <summary>
    /// This is one entry of the api/environments answer. A null LastUpdateTime keeps the entry out
    /// of the published list.
    /// </summary>
    private sealed record Device(string EnvironmentId, string DisplayName, DateTimeOffset? LastUpdateTime);

    /// <summary>
    /// This is the api/license answer, of which only Valid is read.
    /// </summary>
    private sealed record ServerLicense(bool Valid);
}
