using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac
{
    /// <summary>
    /// This registered Objective-C name lets the window in the XIB bind to this class.
    /// </summary>
    [Register("SendErrorView")]
    public class SendErrorView : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public SendErrorView(NativeHandle handle) : base (handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public SendErrorView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
