/*
 * Opens the configuration wizard, reusing the current shell while its window is visible and
 * otherwise building and initializing a new one, then bringing it to the front.
 */
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>
/// Opens the configuration wizard in a mode; one wizard window at a time.
/// </summary>
public class ConfigurationWizardWindowController
{
    private readonly Func<ConfigurationWizardShellViewController> _createShell;
    private ConfigurationWizardShellViewController? _shell;

    public ConfigurationWizardWindowController(Func<ConfigurationWizardShellViewController> createShell)
    {
        _createShell = createShell;
    }

    public void ShowWindow(ConfigurationMode mode, ConfigurationOpenReason reason, LicenseStatus licenseStatus, NSObject sender)
    {
        // A visible wizard is only raised: the new mode and reason are not applied to it.
        if (_shell?.Window?.IsVisible != true)
        {
            _shell = _createShell();
            _shell.Initialize(mode, reason);
        }
        WindowHelper.OpenTopWindow(_shell, sender);
    }
}
