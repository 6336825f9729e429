// Stand-in for Apple's CoreFoundation.CFString: only the member this program uses.
using ObjCRuntime;

namespace CoreFoundation;

public class CFString
{
    /// <summary>
    /// The text of a native CFString; the caller keeps its reference.
    /// </summary>
    public static string? FromHandle(NativeHandle handle) =>
        handle == NativeHandle.Zero ? null : Foundation.CoreFoundationObjects.ReadString(handle);
}
