/*
 * System info for macOS that passes the current user name and null for the remaining base-class
 * arguments.
 */
using Oblatix.ManicTime.Shared.SystemInformation;
using ManicTime.Mac;

namespace ManicTime.Client.Tracker.Mac;

public class MacSystemInfo : DotnetCoreSystemInfo
{
    public MacSystemInfo(DateTimeOffset applicationStartTime, string[] commandLineArguments)
        : base(applicationStartTime, commandLineArguments, Environment.UserName, null, null, null, null)
    {
    }
}
