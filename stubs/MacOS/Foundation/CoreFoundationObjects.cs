// Stand-in: reads the Core Foundation objects that the native stand-in library hands out.
namespace Foundation;

internal static class CoreFoundationObjects
{
    internal static NSObject? Read(nint cf) => null;
}
