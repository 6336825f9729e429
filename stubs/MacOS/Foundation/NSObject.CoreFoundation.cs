// Stand-in: toll-free bridging, as on macOS, where some Foundation objects are Core Foundation objects.
using ObjCRuntime;

namespace Foundation;

public partial class NSObject
{
    /// <summary>
    /// Makes the object answer to a native Core Foundation handle (it owns one reference to it).
    /// </summary>
    private protected void BridgeTo(nint cf)
    {
        Runtime.Unregister(Handle);
        Handle = cf;
        Runtime.Register(this, cf);
    }
}
