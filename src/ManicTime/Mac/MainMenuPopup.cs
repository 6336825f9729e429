/*
 * Registers a plain NSView subclass for nibs; both constructors only hand over to NSView.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac;

[Register("MainMenuPopup")]
public class MainMenuPopup : NSView
{
    public MainMenuPopup(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public MainMenuPopup(NSCoder coder) : base(coder)
    {
    }
}
