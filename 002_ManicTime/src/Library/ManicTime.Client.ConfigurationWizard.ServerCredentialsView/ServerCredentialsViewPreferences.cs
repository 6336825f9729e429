using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public interface IServerCredentialsConfigurationView : IConfigurationView;

// Url and UserName fill the fields: the configured server or what was entered before.
public record ServerCredentialsViewPreferences(bool Skip, string? Url, string? UserName);
