namespace Oblatix.ManicTime.Shared.Time;

public static class DateExtensions
{
    /// <summary>The local date the time belongs to when days start dayStartShift after midnight (earlier times count to the day before).</summary>
    public static DateOnly ToLocalDateOnly(this DateTimeOffset now, TimeSpan dayStartShift) => DateOnly.FromDateTime(now.LocalDateTime - dayStartShift);
}
