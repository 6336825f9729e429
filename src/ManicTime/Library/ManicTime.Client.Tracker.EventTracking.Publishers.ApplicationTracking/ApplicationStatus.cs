/*
 * Declares what an application status provider works with: a process known only by its name plus a
 * window handle. The provider answers Normal, Private or null.
 */
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public interface IApplicationStatusProvider
{
    ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
}

public enum ApplicationStatus
{
    Normal,
    Private
}

public class ActiveProcess
{
    public ActiveProcess(string processName)
    {
        ProcessName = processName;
    }

    public string ProcessName { get; }
}
