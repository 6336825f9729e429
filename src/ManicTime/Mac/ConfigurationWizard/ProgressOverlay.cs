/*
 * Lays a hidden overlay over a view; SetRefreshing shows or hides it, a click on its Cancel button
 * raises OnProgressCancelled, and Dispose unhooks the button and takes the overlay out of the
 * view.
 */
using AppKit;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>
/// Covers a view with a progress indicator and a Cancel button while the wizard works.
/// </summary>
public class ProgressOverlay : IDisposable
{
    private readonly NSView _overlay;
    private readonly NSButton _cancelButton;

    public event EventHandler? OnProgressCancelled;

    public ProgressOverlay(NSView view)
    {
        _overlay = new NSView(view.Bounds) { Hidden = true };
        // The indicator and the button each take the whole bounds of the covered view, and the
        // button is added later, so it lies over the indicator.
        _overlay.AddSubview(new NSProgressIndicator { Frame = view.Bounds });
        _cancelButton = new NSButton(view.Bounds) { Title = "Cancel" };
        _cancelButton.Activated += CancelButtonOnActivated;
        _overlay.AddSubview(_cancelButton);
        view.AddSubview(_overlay);
    }

    public void SetRefreshing(bool value)
    {
        _overlay.Hidden = !value;
    }

    private void CancelButtonOnActivated(object? sender, EventArgs e)
    {
        OnProgressCancelled?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        _cancelButton.Activated -= CancelButtonOnActivated;
        _overlay.RemoveFromSuperview();
        _overlay.Dispose();
    }
}
