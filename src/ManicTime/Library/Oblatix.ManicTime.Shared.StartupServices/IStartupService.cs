namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>A service started with the application and stopped when it quits.</summary>
public interface IStartupService
{
    Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);
}

public enum StartupServiceStartResult
{
    Started,
    NotStarted
}
