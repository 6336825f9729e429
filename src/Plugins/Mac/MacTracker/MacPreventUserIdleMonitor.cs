/*
 * Asks macOS power management for its current assertion status and reports whether the
 * display-sleep-preventing assertion is active, returning false when it is absent, inactive or the
 * query fails.
 */
using System;
using Foundation;
using ManicTime.Client.Tracker.EventTracking.Publishers.ComputerUsageTracking.InactivityTracking;
using Microsoft.Extensions.Logging;
using ObjCRuntime;

namespace Plugins.Mac.MacTracker;

internal class MacPreventUserIdleMonitor : IPreventIdleMonitor
{
    private readonly ILogger<MacPreventUserIdleMonitor> _logger;

    readonly NSString IOPMAssertionType_PreventUserIdleDisplaySleep = new("PreventUserIdleDisplaySleep");

    public MacPreventUserIdleMonitor(ILogger<MacPreventUserIdleMonitor> logger)
    {
        _logger = logger;
    }

    public bool GetPreventDisplayOff()
    {
        nint outDict = nint.Zero;
        try
        {
            // A zero result means success; only then is outDict a copied dictionary that this
            // method must release.
            if (FoundationFunctions.IOPMCopyAssertionsStatus(out outDict) == 0)
            {
                var dict = Runtime.GetNSObject<NSDictionary>(outDict);
                if (dict?.TryGetValue(IOPMAssertionType_PreventUserIdleDisplaySleep, out var assertion) == true)
                {
                    using (assertion)
                    {
                        // Only a numeric level of exactly 1 counts as active; any other value or
                        // type falls through to false.
                        if (assertion is NSNumber level && level.Int32Value == 1)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting GetPreventIdleState");
        }
        finally
        {
            if (outDict != nint.Zero)
            {
                // Runs on every exit, including the early true return, so the copied dictionary is
                // always released once.
                FoundationFunctions.CFRelease(outDict);
            }
        }

        return false;
    }
}
