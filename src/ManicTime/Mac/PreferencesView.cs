using Foundation;
using AppKit;
using ObjCRuntime;

namespace ManicTime.Mac
{
    /// <summary>
    /// Must match the custom class name given to the window in the interface file.
    /// </summary>
    [Register("PreferencesView")]
    public class PreferencesView : NSWindow
    {
        // Called when created from unmanaged code
        public PreferencesView(NativeHandle handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PreferencesView(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
