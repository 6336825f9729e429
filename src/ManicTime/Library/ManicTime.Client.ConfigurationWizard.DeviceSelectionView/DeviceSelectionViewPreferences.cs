/*
 * Marks the device selection page. Its preferences carry the environments offered, each with a
 * display name and last update time, a tag merge warning flag and an optional prompt.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.DeviceSelectionView;

public interface IDeviceSelectionConfigurationView : IConfigurationView;

public enum DeviceSelectionDialogPrompt
{
    DeviceExists,
    DeviceAlreadyPublished
}

public record ServerEnvironment(string EnvironmentId, string DisplayName, DateTimeOffset LastUpdateTime);

public record DeviceSelectionViewPreferences(
    bool Skip,
    IReadOnlyList<ServerEnvironment> Environments,
    bool ShowTagMergeWarning,
    DeviceSelectionDialogPrompt? ShowPrompt,
    bool ShowTakeoverPromptOnConfirm = false);
