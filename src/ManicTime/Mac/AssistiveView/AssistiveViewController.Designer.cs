using AppKit;

using Foundation;

namespace ManicTime.Mac.AssistiveView
{
    [Register("AssistiveViewController")]
    partial class AssistiveViewController
    {
        [Outlet]
        NSButton cbDontShowAgain { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (cbDontShowAgain is not null)
            {
                cbDontShowAgain.Dispose();
                cbDontShowAgain = null;
            }
        }
    }
}
