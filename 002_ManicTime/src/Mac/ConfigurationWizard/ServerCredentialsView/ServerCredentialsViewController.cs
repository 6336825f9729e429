using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

/// <summary>
/// The data server's address, user name and password; Next tests them against the server.
/// </summary>
[Register("ServerCredentialsViewController")]
public class ServerCredentialsViewController : NSViewController, IConfigurationView
{
    private readonly ConfigurationService _configurationService;
    private readonly ErrorService _errorService;

    public ServerCredentialsViewController(ConfigurationService configurationService, TestServerConnection testServerConnection, ErrorService errorService)
        : base("ServerCredentialsView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        _errorService = errorService;
    }

    [Outlet]
    private NSTextField tbServerUrl { get; set; } = null!;

    [Outlet]
    private NSTextField tbUserName { get; set; } = null!;

    [Outlet]
    private NSTextField tbPassword { get; set; } = null!;

    public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        var (configured, buttons, action) = _configurationService.ConfigureServerCredentialsView(state);
        var preferences = configured.ServerCredentialsViewPreferences;
        if (preferences.Skip)
            return Task.FromResult(ViewConfigurationResult.Skip);
        InvokeOnMainThread(() =>
        {
            _ = View;
            tbServerUrl.StringValue = preferences.Url ?? "";
            tbUserName.StringValue = preferences.UserName ?? "";
        });
        return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(buttons, action));
    }

    public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        string url = "", userName = "", password = "";
        InvokeOnMainThread(() => (url, userName, password) = (tbServerUrl.StringValue, tbUserName.StringValue, tbPassword.StringValue));
        try
        {
            return await _configurationService.ConfirmServerCredentialsViewAsync(state, url, userName, password, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            InvokeOnMainThread(() => _errorService.ShowError(e, false));
            throw;
        }
    }
}
