/*
 * Reads the machine serial number from the IOKit registry entry for the platform expert device. If
 * the service or the property is not found, it returns an empty string. It releases the CF string
 * and the service object it obtained.
 */
using CoreFoundation;
using Foundation;
using ManicTime.Mac;

namespace ManicTime.Client.Tracker.Mac;

/// <summary>
/// Retrieve the mac computer serial number.
/// </summary>
public class MacSerialNumber
{
    /// <summary>
    /// Get the serial number 
    /// </summary>
    public static string GetSerialNumber()
    {
        var serialNumber = string.Empty;

        var service = NativeFunctions.IOServiceGetMatchingService(0,
                    NativeFunctions.IOServiceMatching("IOPlatformExpertDevice"));
        // A zero service means no match, so serialNumber keeps its empty value.
        if (service != 0)
        {
            NSString key = (NSString) "IOPlatformSerialNumber";
            var serialNumberAsCFString = NativeFunctions.IORegistryEntryCreateCFProperty(service, key.Handle, IntPtr.Zero, 0);
            if (serialNumberAsCFString != IntPtr.Zero)
            {
                serialNumber = CoreFoundation.CFString.FromHandle(serialNumberAsCFString);
                // The property was obtained through a Create call, so this code owns it and must
                // release it after copying.
                NativeFunctions.CFRelease(serialNumberAsCFString);
            }

            NativeFunctions.IOObjectRelease(service);
        }

        return serialNumber;
    }
}
