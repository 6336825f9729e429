/*
 * System reads the machine's local time; Now is virtual, so a subclass can supply another time.
 */
namespace Oblatix.ManicTime.Shared.TimeProviders;

public class Clock
{
    /// <summary>The machine's clock.</summary>
    public static Clock System { get; } = new();

    public virtual DateTimeOffset Now() => DateTimeOffset.Now;
}

public static class ClockExtensions
{
    public static DateTime ToClockLocalTime(this DateTimeOffset value) => value.LocalDateTime;
}
