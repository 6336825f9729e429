/*
 * Marks the finish page; its preferences carry a skip flag and a licence error, null when there is
 * none.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.FinishConfigurationView;

public interface IFinishConfigurationView : IConfigurationView;

public record FinishViewPreferences(bool Skip, LicenseError? LicenseError);
