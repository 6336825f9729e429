/*
 * Marks the local licence page. Its preferences carry the licence, a message from
 * LocalLicenseMessage, whether the licence may change and is valid, and an optional licence to
 * create, null by default.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView;

public interface ILocalLicenseConfigurationView : IConfigurationView;

public record LocalLicenseViewPreferences(
    bool Skip,
    License? License,
    LocalLicenseViewPreferences.LocalLicenseMessage Message,
    bool CanChangeLicense,
    bool IsLicenseValid,
    CreateLicense? PredeterminedLicense = null)
{
    public enum LocalLicenseMessage
    {
        None,
        LicenseIsSetInDeploymentFile,
        LicenseOnServerCantBeChanged,
        LicenseOnServerIsNotConfigured,
        LicenseOnServerIsInvalid,
        TrialWillExpireSoon,
        ProfessionalLicenseHasExpired
    }
}
