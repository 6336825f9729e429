/*
 * An AppKit window registered under "AboutView", created from a native handle or, through
 * initWithCoder:, from an archive.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac;

[Register("AboutView")]
public class AboutView : NSWindow
{
    public AboutView(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public AboutView(NSCoder coder) : base(coder)
    {
    }
}
