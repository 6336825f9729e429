/*
 * Registers a wizard page view with the Objective-C runtime, to be built from a native handle or a
 * nib coder.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView;

[Register("PublishSettingsView")]
public class PublishSettingsView : NSView, IConfigurationWizardView
{
    public PublishSettingsView(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public PublishSettingsView(NSCoder coder) : base(coder)
    {
    }
}
