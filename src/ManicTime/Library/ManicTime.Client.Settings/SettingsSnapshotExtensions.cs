/*
 * Reads two boolean settings from a settings snapshot, and each one falls back to true when its
 * key is absent. A missing setting therefore allows editing settings and allows the
 * coming-from-away notification.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Settings;

public static class SettingsSnapshotExtensions
{
    /// <summary>general.allowEditSettings; true when not set.</summary>
    public static bool GetGeneralAllowEditSettings(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<bool?>("general.allowEditSettings") ?? true;

    /// <summary>privacyAndNotifications.comingFromAwayNotification; true when not set.</summary>
    public static bool GetPrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get<bool?>("privacyAndNotifications.comingFromAwayNotification") ?? true;
}
