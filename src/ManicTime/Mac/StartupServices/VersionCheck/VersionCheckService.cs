/*
 * Starts a daily background check for a newer client version once the license is valid. StartAsync
 * subscribes to license changes, and each change calls EnsureVersionCheck, which starts a single
 * loop after a locked flag test. The loop checks only while the setting allows, logs failures, and
 * waits a day between checks. StopAsync cancels the shared token to end the loop and disposes the
 * license subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Licensing;
namespace ManicTime.Mac.StartupServices.VersionCheck;

internal class VersionCheckService : IStartupService
{
    private GlobalAppSettings _globalAppSettings;
    private VersionChecker _versionChecker;
    private readonly IObservableLicenseStatus _observableLicenseStatus;
    /// <summary>
    /// Set once under _syncLock and never reset, so at most one loop runs for the service's
    /// lifetime, even if the license becomes invalid and then valid again.
    /// </summary>
    private bool _versionCheckTimerEnabled;
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    private IDisposable _licenseChangedSubscription;
    private object _syncLock = new object();

    public VersionCheckService(GlobalAppSettings globalAppSettings, VersionChecker versionChecker, IObservableLicenseStatus observableLicenseStatus)
    {
        _versionChecker = versionChecker;
        _observableLicenseStatus = observableLicenseStatus;
        _globalAppSettings = globalAppSettings;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _licenseChangedSubscription = _observableLicenseStatus.Observe().SafeSubscribe(OnLicenseStatusChanged);
        return Task.FromResult(StartupServiceStartResult.Started);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Cancelling stops the loop at its next token check or during its delay, and disposing
        // stops further license notifications from starting anything.
        _cancellationTokenSource.Cancel();
        _licenseChangedSubscription.Dispose();
        return Task.FromResult(true);
    }

    private void OnLicenseStatusChanged(LicenseStatus licenseStatus)
    {
        EnsureVersionCheck();
    }

    private void EnsureVersionCheck()
    {
        // With an invalid license this returns before the flag is set, so a later valid status can
        // still start the loop.
        if (!LicenseStatusHelper.IsValid(_observableLicenseStatus.LicenseStatus))
        {
            return;
        }

        // The lock makes the test and the set one step, so two concurrent license notifications
        // cannot both start a loop.
        lock (_syncLock)
        {
            if (_versionCheckTimerEnabled)
            {
                return;
            }
            _versionCheckTimerEnabled = true;
        }

        // The loop runs on the thread pool and is not awaited, so the license callback returns at
        // once.
        Task.Run(() => CheckForNewVersion(_cancellationTokenSource.Token).Forget());
    }

    private async Task CheckForNewVersion(CancellationToken cancellationToken)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // While the setting is off the check is skipped, not the loop, so turning it on
                // again resumes the checks.
                if (_globalAppSettings.GetSnapshot().Get<bool>("automaticVersionCheck.enabled"))
                {
                    _ = await _versionChecker.CheckForNewVersionAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // A failed check is logged and the loop still reaches the delay, so one error only
                // skips that day's check.
                ApplicationLog.WriteError(ex);
            }

            // A cancelled delay throws outside the try, so it ends the loop instead of being
            // logged.
            await Task.Delay(TimeSpan.FromDays(1), cancellationToken).ConfigureAwait(false);
        }
    }
}
