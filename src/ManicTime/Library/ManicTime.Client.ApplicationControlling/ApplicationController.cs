using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ApplicationControlling;

public interface IApplicationController
{
    Task ExitAsync();
}

/// <summary>
/// Starts the startup services, and at exit stops those that started, then ends the application.
/// </summary>
public class ApplicationController : IApplicationController
{
    private readonly IEnumerable<IStartupService> _services;
    private readonly Action _terminate;
    private readonly List<IStartupService> _started = new();
    private bool _exiting;

    /// <param name="terminate">Ends the application; runs once, after the services stopped.</param>
    public ApplicationController(IEnumerable<IStartupService> services, Action terminate)
    {
        _services = services;
        _terminate = terminate;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        foreach (var service in _services)
        {
            if (await service.StartAsync(ct).ConfigureAwait(false) == StartupServiceStartResult.Started)
            {
                lock (_started)
                {
                    _started.Add(service);
                }
            }
        }
    }

    /// <summary>
    /// Stops the started services in reverse order; a service that fails to stop is logged and
    /// does not keep the application from ending. A second call does nothing.
    /// </summary>
    public async Task ExitAsync()
    {
        IStartupService[] started;
        lock (_started)
        {
            if (_exiting)
            {
                return;
            }
            _exiting = true;
            started = _started.AsEnumerable().Reverse().ToArray();
        }
        foreach (var service in started)
        {
            try
            {
                await service.StopAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
        _terminate();
    }
}
