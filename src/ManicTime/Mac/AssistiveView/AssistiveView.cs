/*
 * Shows a window that points the user to the accessibility privacy settings. The settings button
 * opens that pane, by URL or by AppleScript depending on the OS major version, and either button
 * then closes the window. Before closing, it saves the don't-show-again choice in the background
 * when that checkbox is ticked. Closing the window disposes both the window and its controller.
 */
using System;
using System.Threading.Tasks;

using AppKit;

using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

using Foundation;

using ObjCRuntime;

namespace ManicTime.Mac.AssistiveView;

[Register("AssistiveView")]
public class AssistiveView : NSWindow
{
    public AssistiveView(NativeHandle handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public AssistiveView(NSCoder coder) : base(coder)
    {
    }

    public override void AwakeFromNib() => base.AwakeFromNib();
}

public partial class AssistiveViewController : NSWindowController
{
    private const string _openPrivacyScript = @"tell application ""System Preferences""
    set securityPane to pane id ""com.apple.preference.security""
    tell securityPane to reveal anchor ""Privacy_Accessibility""
    activate
end tell";

    private readonly GlobalAppSettings _globalAppSettings;

    public AssistiveViewController(nint handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public AssistiveViewController(NSCoder coder) : base(coder)
    {
    }

    public AssistiveViewController(GlobalAppSettings globalAppSettings) : base("AssistiveView")
    {
        _globalAppSettings = globalAppSettings;
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();

        // After this handler runs, neither the window nor the controller may be used again.
        Window.WillClose += (_, _) =>
        {
            Window.OrderOut(this);
            Window.Dispose();
            Dispose();
        };
    }

    public new AssistiveView Window => (AssistiveView)base.Window;

    [Action("btnOnOpenSettings:")]
    private void btnOnOpenSettings(NSObject sender)
    {
        try
        {
            // Major version 13 and later open the pane through a settings URL; earlier versions
            // run the AppleScript above.
            if (Environment.OSVersion.Version.Major >= 13)
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(@"x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility"));
            else
                RunScript(_openPrivacyScript);

            CloseWindow();
        }
        catch (Exception ex)
        {
            // Errors from either path are logged and the window stays open, because CloseWindow is
            // skipped.
            ApplicationLog.WriteError(ex);
        }
    }

    [Action("btnOnSkip:")]
    private void btnOnSkip(NSObject sender) => CloseWindow();

    private void CloseWindow()
    {
        if (cbDontShowAgain.State == NSCellStateValue.On)
        {
            UpdateDontShowAgainWindowSetting().Forget();
        }

        Window.Close();
    }

    private void RunScript(string scriptText)
    {
        // Drains Objective-C objects that are autoreleased while the script runs, once the method
        // exits.
        using var _ = new NSAutoreleasePool();

        using var script = new NSAppleScript(scriptText);
        NSDictionary error = null;
        try
        {
            using var result = script.ExecuteAndReturnError(out error);
            // Only the script text is logged, not the contents of the error dictionary.
            if (error != null && error.Count > 0)
                ApplicationLog.WriteError("Error in script: " + scriptText);
        }
        finally
        {
            // Disposed in finally so the error dictionary is released even when execution throws.
            error?.Dispose();
        }
    }

    private async Task UpdateDontShowAgainWindowSetting()
    {
        _globalAppSettings
            .GetSnapshot();

        // Read before the await: the window and this controller are disposed once it closes.
        var dontShowAgain = cbDontShowAgain.State == NSCellStateValue.On;
        // ConfigureAwait(false) lets the update and the commit continue off the main thread, which
        // is possible because the checkbox value was already read.
        using var updater = await _globalAppSettings
            .GetUpdaterAsync()
            .ConfigureAwait(false);

        updater.Update("tracking.dontShowAccessibilityView", dontShowAgain, UpdateOptions.Undoing);
        await updater.CommitAsync().ConfigureAwait(false);
    }
}
