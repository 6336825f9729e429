/*
 * An AppKit view registered with the Objective-C runtime as ConfigureServerView, so interface
 * files can create it. Both native constructors call the shared Initialize hook, which has no
 * body.
 */
using System;
using AppKit;
using ManicTime.Client;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ManicTime.Client.Licensing;
using ManicTime.Client.Web;
using ManicTime.Mac.ConfigurationWizard;
using Foundation;

namespace ManicTime.Mac
{
    [Register("ConfigureServerView")]
    public class ConfigureServerView : NSView
    {
        /// <summary>
        /// Used when the runtime wraps an existing native object by its handle.
        /// </summary>
        public ConfigureServerView(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        /// <summary>
        /// Used when the view is decoded from an archived interface file.
        /// </summary>
        [Export("initWithCoder:")]
        public ConfigureServerView(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
        }
    }
}
