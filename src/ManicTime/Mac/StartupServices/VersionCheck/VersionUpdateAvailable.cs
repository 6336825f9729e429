/*
 * Carries the newer release's details in each notification that VersionChecker publishes.
 */
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Mac.StartupServices.VersionCheck;

public class VersionUpdateAvailable
{
    public VersionDetails VersionDetails { get; }

    public VersionUpdateAvailable(VersionDetails versionDetails)
    {
        VersionDetails = versionDetails;
    }
}
