// Stand-in: reads the Core Foundation objects that the native stand-in library hands out, and maps the
// macOS framework paths the code imports to that library (native/, built beside MacOS.dll).
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using ObjCRuntime;

namespace Foundation;

internal static partial class CoreFoundationObjects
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
        var size = CFStringGetLength(cf) * 3 + 1;
        var buffer = new byte[size];
        return CFStringGetCString(cf, buffer, size, Utf8) ? Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0)) : "";
    }

    internal static nint CreateString(string value) => CFStringCreateWithCString(0, value, Utf8);

    [LibraryImport(CF, StringMarshalling = StringMarshalling.Utf8)]
    private static partial nint CFStringCreateWithCString(nint allocator, string value, uint encoding);

    [LibraryImport(CF)]
    internal static partial void CFRelease(nint cf);

    [LibraryImport(CF)]
    private static partial nint CFGetTypeID(nint cf);

    [LibraryImport(CF)]
    private static partial nint CFStringGetTypeID();

    [LibraryImport(CF)]
    private static partial nint CFNumberGetTypeID();

    [LibraryImport(CF)]
    private static partial nint CFDictionaryGetTypeID();

    [LibraryImport(CF)]
    private static partial nint CFStringGetLength(nint cf);

    [LibraryImport(CF)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static partial bool CFStringGetCString(nint cf, [Out] byte[] buffer, nint size, uint encoding);

    [LibraryImport(CF)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static partial bool CFNumberGetValue(nint cf, nint type, out long value);

    [LibraryImport(CF)]
    private static partial nint CFDictionaryGetCount(nint cf);

    [LibraryImport(CF)]
    private static partial void CFDictionaryGetKeysAndValues(nint cf, [Out] nint[] keys, [Out] nint[] values);
}
