using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView;

public interface IFinishConfigurationView : IConfigurationView;

// LicenseError: no valid licence would be left, so nothing was saved.
public record FinishViewPreferences(bool Skip, LicenseError? LicenseError);
