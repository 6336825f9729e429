using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.Time;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;

public enum OffTheRecordForDurationEnum
{
    FifteenMinutes,
    OneHour,
    UntilTomorrow
}

/// <summary>
/// Off the record for a while; back on the record by itself when the time is up.
/// </summary>
public class TimeLimitedOffTheRecordSchedule
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IScheduler _scheduler;
    private readonly BehaviorSubject<bool> _isOffTheRecord = new(false);
    private readonly SerialDisposable _timer = new();

    /// <param name="scheduler">Runs the end of the period; the default is the system's timers.</param>
    public TimeLimitedOffTheRecordSchedule(GlobalAppSettings globalAppSettings, IScheduler? scheduler = null)
    {
        _globalAppSettings = globalAppSettings;
        _scheduler = scheduler ?? DefaultScheduler.Instance;
    }

    internal IObservable<bool> Observe() => _isOffTheRecord;

    /// <summary>
    /// Replaces any running period. Until tomorrow ends at the start of the next day, as the day
    /// start shift sets it.
    /// </summary>
    public void ScheduleForDuration(OffTheRecordForDurationEnum duration)
    {
        var now = ObservableClock.Now;
        var until = duration switch
        {
            OffTheRecordForDurationEnum.FifteenMinutes => now.AddMinutes(15),
            OffTheRecordForDurationEnum.OneHour => now.AddHours(1),
            _ => NextDayStart(now)
        };
        _isOffTheRecord.OnNext(true);
        _timer.Disposable = _scheduler.Schedule(until - now, () => _isOffTheRecord.OnNext(false));
    }

    internal void Cancel()
    {
        _timer.Disposable = null;
        _isOffTheRecord.OnNext(false);
    }

    private DateTimeOffset NextDayStart(DateTimeOffset now)
    {
        var shift = _globalAppSettings.GetSnapshot().GetDayStartShift();
        var start = now.ToLocalDateOnly(shift).AddDays(1).ToDateTime(TimeOnly.MinValue) + shift;
        return new DateTimeOffset(start, TimeZoneInfo.Local.GetUtcOffset(start));
    }
}
