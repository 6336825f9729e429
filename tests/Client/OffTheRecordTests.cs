/*
 * Tests how the off-the-record state combines a manual switch with a time-limited schedule, using
 * a HistoricalScheduler for time instead of the wall clock. Each instance builds its own
 * scheduler, settings, manual schedule, timed schedule and OffTheRecordStateUpdater. It then
 * copies every IsOffTheRecord value the updater publishes into _off. ObservableClock.Override
 * returns the scheduler's Now, so AdvanceBy moves both the scheduled timers and the clock the
 * schedules read. The ObservableClock collection keeps these tests from running in parallel with
 * other tests that override the same static clock.
 */
using System.Reactive.Concurrency;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ObservableClocks;
using static ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord.OffTheRecordForDurationEnum;

namespace Tests.Client;

[Collection("ObservableClock")]
public class OffTheRecordTests
{
    private readonly HistoricalScheduler _scheduler;
    private readonly ManualOffTheRecordSchedule _manual = new();
    private readonly TimeLimitedOffTheRecordSchedule _timed;
    private readonly OffTheRecordStateUpdater _updater;
    /// <summary>
    /// Holds the last IsOffTheRecord value the updater published; it stays false until an event
    /// arrives.
    /// </summary>
    private bool _off;

    public OffTheRecordTests() : this(10, "{}") { }

    /// <summary>
    /// Theories use this constructor to get a fresh instance with their own start hour and settings
    /// JSON. The public constructor uses 10:00 and empty settings.
    /// </summary>
    private OffTheRecordTests(int startHour, string settings)
    {
        var start = new DateTime(2026, 3, 10, startHour, 0, 0);
        // The start uses the local UTC offset for that moment, so the scheduler's Now matches
        // local wall-clock time at startHour.
        _scheduler = new HistoricalScheduler(new DateTimeOffset(start, TimeZoneInfo.Local.GetUtcOffset(start)));
        // Code that reads ObservableClock now sees the scheduler's virtual time, which only
        // AdvanceBy moves.
        ObservableClock.Override = () => _scheduler.Now;
        var app = new GlobalAppSettings { Defaults = new DynamicSettings(settings) };
        _timed = new TimeLimitedOffTheRecordSchedule(app, _scheduler);
        _updater = new OffTheRecordStateUpdater(app, _manual, _timed);
        _updater.Observe().Subscribe(e => _off = e.IsOffTheRecord);
    }

    [Theory]
    [InlineData(FifteenMinutes, 10, 15)]
    [InlineData(OneHour, 10, 60)]
    [InlineData(UntilTomorrow, 10, 18 * 60)] // to tomorrow 04:00
    [InlineData(UntilTomorrow, 2, 2 * 60)] // before 04:00 it is still yesterday
    public void TimedPeriodEndsByItself(OffTheRecordForDurationEnum duration, int startHour, int minutes)
    {
        // With the day starting at 04:00, a start at 10:00 runs until tomorrow's 04:00, which is
        // 18 × 60 = 1080 minutes away. A start at 02:00 still belongs to the day that began
        // yesterday at 04:00, so the period ends at today's 04:00, 120 minutes away.
        var t = new OffTheRecordTests(startHour, """{"general":{"dayStartShift":"04:00:00"}}""");
        t._timed.ScheduleForDuration(duration);
        // Stopping one minute short and then adding the last minute pins the end to the exact
        // minute. The state is still off before that minute and back on the record after it.
        t._scheduler.AdvanceBy(TimeSpan.FromMinutes(minutes - 1));
        Assert.True(t._off);
        t._scheduler.AdvanceBy(TimeSpan.FromMinutes(1));
        Assert.False(t._off);
    }

    [Fact]
    public void ManualBeatsTimed()
    {
        _manual.SetOffTheRecord(true);
        _timed.ScheduleForDuration(FifteenMinutes);
        _scheduler.AdvanceBy(TimeSpan.FromHours(1));
        Assert.True(_off); // the period's end leaves the manual choice
        // Manual is turned off first, so the one-hour period alone keeps the state off on the next
        // assert.
        _manual.SetOffTheRecord(false);
        _timed.ScheduleForDuration(OneHour);
        Assert.True(_off);
        _manual.SetOffTheRecord(false); // going on the record by hand ends the period
        Assert.False(_off);
    }

    [Fact]
    public void DisabledKeepsTrackingOnTheRecord()
    {
        // Under the default "{}" settings, manual off-the-record is enabled. TryGetValue reads the
        // observable's current value without waiting.
        Assert.True(_updater.ObserveManualOffTheRecordEnabled().TryGetValue(out var on) && on.Enabled);
        var t = new OffTheRecordTests(10, """{"tracking":{"offTheRecordEnabled":false}}""");
        Assert.True(t._updater.ObserveManualOffTheRecordEnabled().TryGetValue(out var off) && !off.Enabled);
        // With offTheRecordEnabled false, the manual request is ignored and _off stays false.
        t._manual.SetOffTheRecord(true);
        Assert.False(t._off);
    }
}
