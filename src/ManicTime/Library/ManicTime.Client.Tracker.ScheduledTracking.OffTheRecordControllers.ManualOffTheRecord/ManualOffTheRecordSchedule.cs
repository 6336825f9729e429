using System.Reactive.Subjects;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

/// <summary>
/// Off the record by the user's choice, until the user goes back on the record.
/// </summary>
public class ManualOffTheRecordSchedule
{
    private readonly BehaviorSubject<bool> _isOffTheRecord = new(false);

    internal IObservable<bool> Observe() => _isOffTheRecord;

    public void SetOffTheRecord(bool isOffTheRecord) => _isOffTheRecord.OnNext(isOffTheRecord);
}
