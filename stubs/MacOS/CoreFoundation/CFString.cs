// Stand-in for Apple's CoreFoundation.CFString: only the member this program uses.
using ObjCRuntime;

namespace CoreFoundation;

public class CFString
{
    // The caller keeps its reference.
    public static string? FromHandle(NativeHandle handle) =>
        handle == NativeHandle.Zero ? null : Foundation.CoreFoundationObjects.ReadString(handle);
}
