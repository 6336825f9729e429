// Stand-in: registers an object under a native Core Foundation handle (see NSObject.BridgeTo).
using Foundation;

namespace ObjCRuntime;

public static partial class Runtime
{
    internal static void Register(NSObject obj, nint handle) => Objects[handle] = new WeakReference<NSObject>(obj);
}
