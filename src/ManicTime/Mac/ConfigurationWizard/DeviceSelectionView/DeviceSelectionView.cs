/*
 * An AppKit view registered with the Objective-C runtime as DeviceSelectionView for a
 * configuration wizard step; both native constructors call an empty Initialize.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;

[Register("DeviceSelectionView")]
public class DeviceSelectionView : NSView, IConfigurationWizardView
{
	public DeviceSelectionView(nint handle) : base(handle)
	{
		Initialize();
	}

	[Export("initWithCoder:")]
	public DeviceSelectionView(NSCoder coder) : base(coder)
	{
		Initialize();
	}

	void Initialize()
	{
	}
}
