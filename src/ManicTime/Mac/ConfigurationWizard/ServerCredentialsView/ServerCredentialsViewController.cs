/*
 * Drives the wizard's server credentials page. ConfigureAsync gets the page's preferences, buttons
 * and response action from the configuration service and keeps the preferences. ViewWillAppear
 * fills the fields from those preferences, and they also decide whether the page is skipped, so
 * ConfigureAsync has to run before the other two. ConfirmAsync reads the fields and has the
 * service confirm them, returning the new state, while a skipped page passes the state through
 * unchanged.
 */
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

/// <summary>
/// The data server's address, user name and password; Next tests them against the server.
/// </summary>
[Register("ServerCredentialsViewController")]
public class ServerCredentialsViewController : NSViewController, IServerCredentialsConfigurationView
{
    private readonly ConfigurationService _configurationService;
    private readonly ErrorService _errorService;
    private ServerCredentialsViewPreferences _preferences;

    // The service tests the connection through the same TestServerConnection.
    public ServerCredentialsViewController(
        ConfigurationService configurationService,
        TestServerConnection testServerConnection,
        ErrorService errorService)
        : base("ServerCredentialsView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        _errorService = errorService;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();
        // A missing URL or user name shows as empty text, and the password field is never filled
        // from the preferences.
        tbServerUrl.StringValue = _preferences.Url ?? "";
        tbUserName.StringValue = _preferences.UserName ?? "";
    }

    public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        var (newState, buttons, responseAction) = _configurationService.ConfigureServerCredentialsView(state);
        _preferences = newState.ServerCredentialsViewPreferences;
        // A skipped page reports Skip, and the buttons and response action the service gave are
        // dropped.
        return Task.FromResult(_preferences.Skip
            ? ViewConfigurationResult.Skip
            : ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction));
    }

    /// <summary>
    /// A refused or unreachable server is shown and rethrown, so the wizard stays on this page.
    /// </summary>
    public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        if (_preferences.Skip)
            return state;
        string url = null, userName = null, password = null;
        // The text fields are read on the main thread. The URL and user name are trimmed, and the
        // password is passed exactly as typed.
        InvokeOnMainThread(() => (url, userName, password) =
            (tbServerUrl.StringValue.Trim(), tbUserName.StringValue.Trim(), tbPassword.StringValue));
        try
        {
            return await _configurationService.ConfirmServerCredentialsViewAsync(state, url, userName, password, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation passes through without a message. Any other failure is shown on the
            // main thread, because after ConfigureAwait(false) this code may be running without
            // the UI context.
            InvokeOnMainThread(() => _errorService.ShowError(e, false));
            throw;
        }
    }

    [Outlet]
    private NSTextField tbServerUrl { get; set; }

    [Outlet]
    private NSTextField tbUserName { get; set; }

    [Outlet]
    private NSSecureTextField tbPassword { get; set; }
}
