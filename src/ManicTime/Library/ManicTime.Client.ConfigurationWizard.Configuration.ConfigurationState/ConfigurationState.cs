/*
 * Holds what the configuration wizard gathers, plus one preferences record for each wizard page.
 * Mode and CurrentLicense are fixed when the state is created; the other answers have internal
 * setters and change while the wizard walks its pages. ChangesServer, NewServer and HasServer are
 * computed on every read from Mode, Source, ServerId and UserName, so they follow the latest
 * answers.
 */
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

public enum ConfigurationMode
{
    FirstRun,
    EditLicense,
    SetupLocalOrServer,
    SetupLocalForExistingServer
}

public enum ConfigurationOpenReason
{
    Unknown,
    Default,
    Explicit
}

// What the wizard gathers; ConfigurationService fills it in place, the finish saves it.
public class ConfigurationState(ConfigurationMode mode, ConfigurationOpenReason openReason)
{
    public ConfigurationMode Mode { get; } = mode;

    public ConfigurationSource? Source { get; internal set; }

    /// <summary>
    /// Init-only, so it keeps the licence the state was created with, while License may be replaced
    /// during the run.
    /// </summary>
    public License? CurrentLicense { get; internal init; }

    public License? License { get; internal set; }

    public string? ServerId { get; internal set; }

    public string? ServerUrl { get; internal set; }

    public string? UserName { get; internal set; }

    public string? Password { get; internal set; }

    public bool? ServerLicenseValid { get; internal set; }

    public string? EnvironmentId { get; internal set; }

    public string? DeviceName { get; internal set; }

    public string? TakeoverEnvironmentId { get; internal set; }

    public bool TagMergeWarning { get; internal set; }

    public SettingsServerTimeline[]? PublishTimelines { get; internal set; }

    public bool PublishScreenshots { get; internal set; }

    // May this run set or remove the server; does it set one up; will the client use one.
    public bool ChangesServer => Mode is ConfigurationMode.FirstRun or ConfigurationMode.SetupLocalOrServer;

    /// <summary>
    /// False when Source is Web, Local or still null, even in a mode that may change the server.
    /// </summary>
    public bool NewServer => ChangesServer && Source == ConfigurationSource.Server;

    /// <summary>
    /// In EditLicense or SetupLocalForExistingServer this depends on stored values, and both must
    /// be non-null. For example, ServerId set but UserName null gives false.
    /// </summary>
    public bool HasServer => ChangesServer ? NewServer : ServerId != null && UserName != null;

    public ConfigurationSourceViewPreferences ConfigurationSourceViewPreferences { get; internal set; }

    public ServerCredentialsViewPreferences ServerCredentialsViewPreferences { get; internal set; }

    public DeviceSelectionViewPreferences DeviceSelectionViewPreferences { get; internal set; }

    public PublishSettingsViewPreferences PublishSettingsViewPreferences { get; internal set; }

    public LocalLicenseViewPreferences LocalLicenseViewPreferences { get; internal set; }

    public FinishViewPreferences FinishViewPreferences { get; internal set; }
}
