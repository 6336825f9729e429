using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>
/// A page view shown inside the wizard's content view.
/// </summary>
public interface IConfigurationWizardView
{
}

/// <summary>
/// The wizard window; closing it asks the shell, which may turn the close into a wizard step.
/// </summary>
[Register("ConfigurationWizardShellView")]
public class ConfigurationWizardShellView : NSWindow
{
    public ConfigurationWizardShellView(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public ConfigurationWizardShellView(NSCoder coder) : base(coder)
    {
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        WindowShouldClose = _ => WindowController is not ConfigurationWizardShellViewController shell || shell.OnDeleteEvent(_ => { });
    }
}
