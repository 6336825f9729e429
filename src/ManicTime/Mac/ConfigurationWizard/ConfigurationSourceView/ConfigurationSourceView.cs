/*
 * A view for the configuration wizard's source step, registered under its class name so AppKit can
 * create it from a nib.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView
{
    [Register("ConfigurationSourceView")]
    public class ConfigurationSourceView : NSView, IConfigurationWizardView
    {
        public ConfigurationSourceView(IntPtr handle) : base(handle) => Initialize();

        /// <summary>
        /// Both constructors call Initialize, so it runs whether the view wraps a native handle or
        /// is unarchived by a coder.
        /// </summary>
        [Export("initWithCoder:")]
        public ConfigurationSourceView(NSCoder coder) : base(coder) => Initialize();

        void Initialize()
        {
        }
    }
}
