using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Shared.ObservableClocks;

public static class ObservableClock
{
    /// <summary>Tests set this to fix the time; null uses the system clock.</summary>
    public static Func<DateTimeOffset>? Override { get; set; }

    public static DateTimeOffset Now => Override?.Invoke() ?? Clock.System.Now();
}
