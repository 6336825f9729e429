/*
 * AppKit view registered with Objective-C; both native constructors run Initialize once the base
 * view exists.
 */
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

[Register("LocalLicenseView")]
public class LocalLicenseView :
	AppKit.NSView, IConfigurationWizardView
{
#pragma warning disable CS8618

	public LocalLicenseView(IntPtr handle) : base(handle)
	{
		Initialize();
	}

	/// <summary>
	/// Used when the view is unarchived from a nib or storyboard.
	/// </summary>
	[Export("initWithCoder:")]
	public LocalLicenseView(NSCoder coder) : base(coder)
	{
		Initialize();
	}

	void Initialize()
	{
	}
}
