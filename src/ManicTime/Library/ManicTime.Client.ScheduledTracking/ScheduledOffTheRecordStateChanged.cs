/*
 * Carries one immutable flag, IsOffTheRecord, set at construction.
 */
namespace ManicTime.Client.ScheduledTracking;

public class ScheduledOffTheRecordStateChanged(bool isOffTheRecord)
{
    public bool IsOffTheRecord { get; } = isOffTheRecord;
}
