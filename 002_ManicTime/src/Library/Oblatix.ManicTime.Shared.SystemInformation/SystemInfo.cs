using System.Reflection;
using System.Runtime.InteropServices;

using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Shared.SystemInformation;

/// <summary>Facts about the running application; Current is set once at start.</summary>
public abstract class SystemInfo
{
    public static SystemInfo Current { get; set; } =
        new DotnetCoreSystemInfo(Clock.System.Now(), Environment.GetCommandLineArgs(), Environment.UserName, null, null, null, null);

    public abstract Version ApplicationVersion { get; }
}

/// <summary>Takes what it is given; a null detail is read from the runtime (the version from the entry assembly).</summary>
public class DotnetCoreSystemInfo(
    DateTimeOffset applicationStartTime, string[] commandLineArguments, string userName, string? machineName,
    string? operatingSystem, Version? applicationVersion, string? applicationDirectory) : SystemInfo
{
    public DateTimeOffset ApplicationStartTime { get; } = applicationStartTime;

    public string[] CommandLineArguments { get; } = commandLineArguments;

    public string UserName { get; } = userName;

    public string MachineName { get; } = machineName ?? Environment.MachineName;

    public string OperatingSystem { get; } = operatingSystem ?? RuntimeInformation.OSDescription;

    public override Version ApplicationVersion { get; } =
        applicationVersion ?? Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);

    public string ApplicationDirectory { get; } = applicationDirectory ?? AppContext.BaseDirectory;
}
