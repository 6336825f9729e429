/*
 * Marks the publish settings page; its preferences carry the available timelines, the timeline
 * types to publish and the screenshot options.
 */
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView;

public interface IPublishSettingsConfigurationView : IConfigurationView;

public record PublishSettingsViewPreferences(
    bool Skip,
    IEnumerable<SettingsServerTimeline> AvailableTimelines,
    IEnumerable<string> PublishTimelineTypes,
    bool PublishScreenshots,
    bool ShowPublishScreenshots,
    bool ShowTagMergeWarning,
    bool CanUpdateTimelines,
    bool ShowEditServerCommands)
{
    /// <summary>
    /// Needs both flags: if timelines can't be updated, a shown screenshot option still can't
    /// change.
    /// </summary>
    public bool CanUpdatePublishScreenshots => CanUpdateTimelines && ShowPublishScreenshots;
}
