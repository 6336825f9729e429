// Stand-in: toll-free bridging, as on macOS, where some Foundation objects are Core Foundation objects.
using ObjCRuntime;

namespace Foundation;

public partial class NSObject
{
    // The object answers to a native Core Foundation handle and owns one reference to it.
    private protected void BridgeTo(nint cf)
    {
        Runtime.Unregister(Handle);
        Handle = cf;
        Runtime.Register(this, cf);
    }
}
