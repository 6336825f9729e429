// Stand-in for Apple's ObjCRuntime.Runtime: maps a handle back to its managed object.
using System.Collections.Concurrent;
using Foundation;

namespace ObjCRuntime;

public static partial class Runtime
{
    private static readonly ConcurrentDictionary<nint, WeakReference<NSObject>> Objects = new();
    private static long _lastHandle = 0x10000;

    internal static nint Register(NSObject obj)
    {
        var handle = (nint)Interlocked.Add(ref _lastHandle, 16);
        Objects[handle] = new WeakReference<NSObject>(obj);
        return handle;
    }

    internal static void Unregister(nint handle) => Objects.TryRemove(handle, out _);

    public static T? GetNSObject<T>(nint ptr) where T : NSObject
    {
        if (ptr == 0)
            return null;
        if (Objects.TryGetValue(ptr, out var weak) && weak.TryGetTarget(out var obj))
            return obj as T;
        // Not one of ours: a Core Foundation object handed out by a native framework.
        return CoreFoundationObjects.Read(ptr) as T;
    }
}
