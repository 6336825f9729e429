using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.Mac.MacTracker;

namespace Tests.Plugins;

public class MacTrackerPluginTests
{
    // The native stand-in reads its state with getenv; Environment.SetEnvironmentVariable does not reach it.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    [InlineData("unavailable", false)] // power management hands back no assertion dictionary
    public void ReportsWhetherAnAssertionKeepsTheDisplayAwake(string state, bool expected)
    {
        setenv("MACOS_STANDIN_PREVENT_DISPLAY_SLEEP", state, 1);
        var monitor = new MacPreventUserIdleMonitor(NullLogger<MacPreventUserIdleMonitor>.Instance);

        Assert.Equal(expected, monitor.GetPreventDisplayOff());
    }
}
