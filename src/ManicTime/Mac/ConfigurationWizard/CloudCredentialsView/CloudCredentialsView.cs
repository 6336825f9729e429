/*
 * Managed side of the wizard page's root view, registered for the native runtime; both native
 * constructors run an Initialize hook that does nothing.
 */
using AppKit;
using Foundation;
using System;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
    public partial class CloudCredentialsView : NSView, IConfigurationWizardView
    {
        public CloudCredentialsView (IntPtr handle) : base (handle) => Initialize ();

        [Export ("initWithCoder:")]
        public CloudCredentialsView (NSCoder coder) : base (coder) => Initialize ();

        void Initialize ()
        {
        }
    }
}
