using AppKit;
using Foundation;

namespace ManicTime.Mac;

/// <summary>
/// Opens windows in front and shows message and confirm boxes through NSAlert.
/// </summary>
public static class WindowHelper
{
    public static void OpenTopWindow(NSWindowController controller, NSObject? sender)
    {
        controller.ShowWindow(sender);
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
    }

    public static void ShowMessageBox(string title, string message)
    {
        var alert = new NSAlert { MessageText = title, InformativeText = message };
        alert.RunModal();
    }

    /// <summary>
    /// onResponse gets the index of the pressed button, 0 for the first.
    /// </summary>
    public static void ShowConfirmBox(this NSWindow window, string title, string message, Action<int> onResponse, params string[] buttons)
    {
        var alert = new NSAlert { MessageText = title, InformativeText = message };
        foreach (var button in buttons)
            alert.AddButton(button);
        alert.BeginSheetModalForWindow(window, response => onResponse((int)(response - (nint)NSAlertButtonReturn.First)));
    }
}
