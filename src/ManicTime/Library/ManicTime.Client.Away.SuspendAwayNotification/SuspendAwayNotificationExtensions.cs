/*
 * Reads, from the global settings snapshot, the day the away notification is suspended for. A null
 * value, or one not in exact yyyy-MM-dd form, fails the parse, so no date counts as suspended.
 */
using System.Globalization;

using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Away.SuspendAwayNotification;

public static class SuspendAwayNotificationExtensions
{
    /// <summary>True when awayNotification.suspendedForDate ("yyyy-MM-dd") is that date.</summary>
    public static bool ShouldSuspendAwayNotificationForDate(this IGlobalAppSettingsSnapshot snapshot, DateOnly date) =>
        DateOnly.TryParseExact(snapshot.Get("awayNotification.suspendedForDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var suspendedFor) && suspendedFor == date;
}
