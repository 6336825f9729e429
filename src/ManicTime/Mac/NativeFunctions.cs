/*
 * Declares native macOS entry points for reading IOKit registry properties and checking
 * accessibility trust. A registry read builds a matching dictionary with IOServiceMatching, finds
 * the service with IOServiceGetMatchingService, and reads a property with
 * IORegistryEntryCreateCFProperty. It then frees the property with CFRelease and the service with
 * IOObjectRelease.
 */
using System;
using System.Runtime.InteropServices;

namespace ManicTime.Mac
{
    class NativeFunctions
    {
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingService")]
        internal static extern uint IOServiceGetMatchingService(uint mainPort, nint matching);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
        internal static extern nint IOServiceMatching(string name);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperty")]
        internal static extern nint IORegistryEntryCreateCFProperty(uint entry, nint key, nint allocator, uint options);
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
        internal static extern int IOObjectRelease(uint obj);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        internal static extern void CFRelease(nint cf);
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "AXAPIEnabled")]
        internal static extern bool AXAPIEnabled();
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "AXIsProcessTrustedWithOptions")]
        internal static extern bool AXIsProcessTrustedWithOptions(nint options);
        internal static bool IsProcessTrustedWithOptions()
        {
            // A zero options pointer means no permission prompt is shown, so this only reports
            // whether the process is already trusted for accessibility.
            return AXIsProcessTrustedWithOptions(0);
        }
    }
}
