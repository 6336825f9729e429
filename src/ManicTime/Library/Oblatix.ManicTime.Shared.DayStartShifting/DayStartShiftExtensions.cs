using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DayStartShifting;

public static class DayStartShiftExtensions
{
    /// <summary>general.dayStartShift: how long after midnight a day starts; zero when not set.</summary>
    public static TimeSpan GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<TimeSpan>("general.dayStartShift");
}
