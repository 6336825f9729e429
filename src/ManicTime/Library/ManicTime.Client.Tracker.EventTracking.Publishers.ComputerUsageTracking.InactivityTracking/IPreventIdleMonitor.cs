namespace ManicTime.Client.Tracker.EventTracking.Publishers.ComputerUsageTracking.InactivityTracking;

/// <summary>
/// Tells whether something (a video player, a presentation) keeps the display from sleeping.
/// </summary>
public interface IPreventIdleMonitor
{
    bool GetPreventDisplayOff();
}
