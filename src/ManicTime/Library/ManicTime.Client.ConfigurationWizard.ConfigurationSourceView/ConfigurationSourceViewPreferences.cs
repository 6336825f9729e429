/*
 * Names where the configuration comes from, and the preferences for the page that asks it.
 * ConfigurationControllerState visits the cloud credentials page only when Source is Web, and
 * NewServer needs Server.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;

public enum ConfigurationSource
{
    Web,
    Local,
    Server
}

public interface IConfigurationSourceConfigurationView : IConfigurationView;

public record ConfigurationSourceViewPreferences(
    ConfigurationSourceViewPreferences.ConfigurationSourceContext Context,
    bool Skip,
    ConfigurationSource? PredeterminedConfigurationSource,
    bool DisableCloudSourceOption,
    bool DisableServerSourceOption,
    bool DisableLocalSourceOption)
{
    public enum ConfigurationSourceContext
    {
        FirstTime,
        TrialEnded,
        Change
    }
}
