/*
 * An AppKit view registered with the Objective-C runtime as FinishConfigurationView for the
 * wizard's last step; both native constructors call an empty Initialize.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;

[Register("FinishConfigurationView")]
public class FinishConfigurationView : NSView, IConfigurationWizardView
{
	public FinishConfigurationView(nint handle) : base(handle)
	{
		Initialize();
	}

	[Export("initWithCoder:")]
	public FinishConfigurationView(NSCoder coder) : base(coder)
	{
		Initialize();
	}

	void Initialize()
	{
	}
}
