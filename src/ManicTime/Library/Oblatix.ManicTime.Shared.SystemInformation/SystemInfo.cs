using System.Reflection;

namespace Oblatix.ManicTime.Shared.SystemInformation;

/// <summary>Facts about the running application; Current is set once at start.</summary>
public abstract class SystemInfo
{
    public static SystemInfo Current { get; set; } = new DotnetCoreSystemInfo(default, [], "", null, null, null, null);

    public abstract Version ApplicationVersion { get; }
}

/// <summary>Of what it is given only the version is read; a null version is the entry assembly's.</summary>
public class DotnetCoreSystemInfo : SystemInfo
{
    public DotnetCoreSystemInfo(
        DateTimeOffset applicationStartTime, string[] commandLineArguments, string userName, string? machineName,
        string? operatingSystem, Version? applicationVersion, string? applicationDirectory) =>
        ApplicationVersion = applicationVersion ?? Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);

    public override Version ApplicationVersion { get; }
}
