// Stand-in: maps the macOS framework paths the code imports to the native stand-in (native/, built beside
// MacOS.dll) and reads the Core Foundation objects it hands out.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using ObjCRuntime;

namespace Foundation;

internal static class CoreFoundationObjects
{
    private const string CF = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
    private const uint Utf8 = 0x08000100;

#pragma warning disable CA2255 // the hook must be in place before any code imports a framework
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void ResolveFrameworks()
    {
        var library = Path.Combine(Path.GetDirectoryName(typeof(NSObject).Assembly.Location)!, "libmacos_standin.so");
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
            name.StartsWith("/System/Library/Frameworks/") ? NativeLibrary.Load(library) : 0;
    }

    internal static NSObject? Read(nint cf)
    {
        if (Runtime.IsManagedHandle(cf))
            return null;
        var type = CFGetTypeID(cf);
        if (type == CFStringGetTypeID())
            return new NSString(ReadString(cf));
        if (type == CFNumberGetTypeID())
        {
            // Every number is read as a 64-bit integer, so a fractional CFNumber loses its
            // fraction here. Apple's bridge keeps the number's own type.
            CFNumberGetValue(cf, 4, out long value); // kCFNumberSInt64Type
            return new NSNumber(value);
        }
        if (type != CFDictionaryGetTypeID())
            return null;
        var count = CFDictionaryGetCount(cf);
        nint[] keys = new nint[count], values = new nint[count];
        CFDictionaryGetKeysAndValues(cf, keys, values);
        var items = new Dictionary<NSObject, NSObject>();
        for (var i = 0; i < count; i++)
            items[Read(keys[i])] = Read(values[i]);
        return new NSDictionary(items);
    }

    internal static string ReadString(nint cf)
    {
        // A UTF-16 unit takes at most three UTF-8 bytes, plus one for the terminator: a 4-unit
        // string gets a 13-byte buffer. A failed conversion yields an empty string.
        var size = CFStringGetLength(cf) * 3 + 1;
        var buffer = new byte[size];
        return CFStringGetCString(cf, buffer, size, Utf8) != 0 ? Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0)) : "";
    }

    internal static nint CreateString(string value) => CFStringCreateWithCString(0, value, Utf8);

    [DllImport(CF)] private static extern nint CFStringCreateWithCString(nint allocator, string value, uint encoding);
    [DllImport(CF)] internal static extern void CFRelease(nint cf);
    [DllImport(CF)] private static extern nint CFGetTypeID(nint cf);
    [DllImport(CF)] private static extern nint CFStringGetTypeID();
    [DllImport(CF)] private static extern nint CFNumberGetTypeID();
    [DllImport(CF)] private static extern nint CFDictionaryGetTypeID();
    [DllImport(CF)] private static extern nint CFStringGetLength(nint cf);
    [DllImport(CF)] private static extern byte CFStringGetCString(nint cf, [Out] byte[] buffer, nint size, uint encoding);
    [DllImport(CF)] private static extern byte CFNumberGetValue(nint cf, nint type, out long value);
    [DllImport(CF)] private static extern nint CFDictionaryGetCount(nint cf);
    [DllImport(CF)] private static extern void CFDictionaryGetKeysAndValues(nint cf, [Out] nint[] keys, [Out] nint[] values);
}
