/*
 * Resumes the away notification by clearing the setting that ShouldSuspendAwayNotificationForDate
 * compares with a date. The updater is disposed on every exit path. Cancellation is checked once,
 * after the updater is obtained, so a cancel throws before anything is updated or committed.
 */
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Away.SuspendAwayNotification;

public class SuspendAwayNotificationService
{
    private readonly GlobalAppSettings _globalAppSettings;

    public SuspendAwayNotificationService(GlobalAppSettings globalAppSettings)
    {
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Clears the day the away notification is suspended for.
    /// </summary>
    public async Task ResumeAwayNotificationAsync(CancellationToken ct)
    {
        using var updater = await _globalAppSettings.GetUpdaterAsync().ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        updater.Update("awayNotification.suspendedForDate", "");
        await updater.CommitAsync().ConfigureAwait(false);
    }
}
