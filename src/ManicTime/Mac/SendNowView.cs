/*
 * An AppKit view exposed to Objective-C as SendNowView so interface files can create it. Both
 * native constructors call an Initialize hook that has no body.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac
{
    [Register("SendNowView")]
    public class SendNowView : NSView
    {
        public SendNowView(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public SendNowView(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
        }
    }
}
