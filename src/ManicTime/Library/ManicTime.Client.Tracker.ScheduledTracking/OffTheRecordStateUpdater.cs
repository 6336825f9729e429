using System.Reactive.Linq;
using System.Reactive.Subjects;
using ManicTime.Client.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Tracker.ScheduledTracking;

/// <summary>
/// Joins the manual and the time-limited schedules into one off-the-record state. Manual beats
/// timed: going back on the record by hand ends a running period, and a period that ends leaves a
/// manual choice in place. With setting <c>tracking.offTheRecordEnabled</c> false (default true)
/// tracking stays on the record.
/// </summary>
public class OffTheRecordStateUpdater
{
    private const string EnabledKey = "tracking.offTheRecordEnabled";
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IObservable<ScheduledOffTheRecordStateChanged> _state;
    private readonly BehaviorSubject<ManualOffTheRecordEnabled> _manualEnabled = new(new(true));

    public OffTheRecordStateUpdater(GlobalAppSettings globalAppSettings, ManualOffTheRecordSchedule manual, TimeLimitedOffTheRecordSchedule timed)
    {
        _globalAppSettings = globalAppSettings;
        manual.Observe().Skip(1).Where(off => !off).Subscribe(_ => timed.Cancel());
        _state = manual.Observe().CombineLatest(timed.Observe(), (m, t) => IsEnabled() && (m || t))
            .DistinctUntilChanged()
            .Select(off => new ScheduledOffTheRecordStateChanged(off));
    }

    /// <summary>
    /// The current state first, then each change.
    /// </summary>
    public IObservable<ScheduledOffTheRecordStateChanged> Observe() => _state;

    /// <summary>
    /// Whether the user may go off the record, read from the settings at each call.
    /// </summary>
    public BehaviorSubject<ManualOffTheRecordEnabled> ObserveManualOffTheRecordEnabled()
    {
        var enabled = IsEnabled();
        if (_manualEnabled.Value.Enabled != enabled)
        {
            _manualEnabled.OnNext(new(enabled));
        }
        return _manualEnabled;
    }

    private bool IsEnabled() => _globalAppSettings.GetSnapshot().Get<bool?>(EnabledKey) ?? true;
}

public class ManualOffTheRecordEnabled(bool enabled)
{
    public bool Enabled { get; } = enabled;
}
