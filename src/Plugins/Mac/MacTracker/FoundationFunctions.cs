using System.Runtime.InteropServices;

namespace Plugins.Mac.MacTracker;

internal static class FoundationFunctions
{
    /// <summary>
    /// Zero on success; the caller owns the returned dictionary and must CFRelease it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOPMCopyAssertionsStatus")]
    internal static extern int IOPMCopyAssertionsStatus(out nint assertionsStatus);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
    internal static extern void CFRelease(nint cf);
}
