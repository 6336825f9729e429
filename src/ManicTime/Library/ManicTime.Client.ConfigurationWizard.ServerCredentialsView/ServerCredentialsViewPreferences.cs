/*
 * Marks the server credentials page; its preferences carry a skip flag and an optional URL and
 * user name.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public interface IServerCredentialsConfigurationView : IConfigurationView;

public record ServerCredentialsViewPreferences(bool Skip, string? Url, string? UserName);
