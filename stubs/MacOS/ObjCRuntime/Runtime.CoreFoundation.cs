// Stand-in: the registry's side of toll-free bridging (see NSObject.BridgeTo).
using Foundation;

namespace ObjCRuntime;

public static partial class Runtime
{
    internal static void Register(NSObject obj, nint handle) => Objects[handle] = new WeakReference<NSObject>(obj);

    // A handle this registry gave out (perhaps of an object since gone) is never a Core Foundation object.
    internal static bool IsManagedHandle(nint handle) => handle > 0 && handle <= Interlocked.Read(ref _lastHandle);
}
