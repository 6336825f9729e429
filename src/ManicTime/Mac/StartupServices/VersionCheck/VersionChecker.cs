/*
 * Asks the version service for the latest stable Mac client release in the current culture and
 * compares it with the running application version. When the release is newer, it stores the
 * details and publishes a notification that observers receive on the default scheduler. Within
 * this class, NewVersionDetails is only ever set to a newer release and is never cleared.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.SystemInformation;
using ManicTime.Client.VersionService;
namespace ManicTime.Mac.StartupServices.VersionCheck;

public class VersionChecker
{
    private readonly VersionServiceClient _versionServiceClient;
    private readonly Subject<VersionUpdateAvailable> _versionUpdateAvailableSubject = new Subject<VersionUpdateAvailable>();
    public VersionDetails? NewVersionDetails { get; private set; }
    public bool VersionUpdateAvailable => NewVersionDetails != null;

    public VersionChecker(VersionServiceClient versionServiceClient)
    {
        _versionServiceClient = versionServiceClient;
    }

    public IObservable<VersionUpdateAvailable> ObserveVersionUpdateAvailability()
    {
        // The subject only delivers updates raised after subscribing, so late subscribers should
        // read NewVersionDetails for an update already found.
        return _versionUpdateAvailableSubject.ObserveOn(Scheduler.Default);
    }

    public async Task<VersionDetails?> CheckForNewVersionAsync(CancellationToken cancellationToken)
    {
        // The server's details are returned even when they are not newer, so callers receive the
        // result whether or not an update exists.
        var latestVersionDetails = await _versionServiceClient.GetLatestVersionNumberAsync("ManicTime/Client/Mac", System.Globalization.CultureInfo.CurrentCulture.Name, isBeta: false, cancellationToken).ConfigureAwait(false);

        if (NewerVersionAvailable(latestVersionDetails))
        {
            NewVersionDetails = latestVersionDetails;
            _versionUpdateAvailableSubject.OnNext(new VersionUpdateAvailable(NewVersionDetails));
        }

        return latestVersionDetails;
    }

    private bool NewerVersionAvailable(VersionDetails? versionDetails)
    {
        var currentVersion = SystemInfo.Current.ApplicationVersion;

        // Null details or an unparsable version string make TryParse fail, so no update is
        // reported. For example, "4.6.1" against a running 4.5.0 is newer.
        return Version.TryParse(versionDetails?.Version, out var newVersion) && newVersion > currentVersion;
    }
}
