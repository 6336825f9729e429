using AppKit;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ErrorCodeHandling;
using Oblatix.ManicTime.Shared;

namespace ManicTime.Mac.SendErrorView;

/// <summary>
/// Shows the help for an error with a known error code.
/// </summary>
[Register("NiceErrorViewController")]
public class NiceErrorViewController : NSWindowController
{
    private readonly IApplicationController _applicationController;
    private ErrorCodeHelp _help = null!;
    private bool _exitOnClose;

    public NiceErrorViewController(IApplicationController applicationController) : base("NiceErrorView")
    {
        _applicationController = applicationController;
    }

    /// <summary>
    /// Call before the window loads; exitOnClose ends the program when the dialog closes.
    /// </summary>
    public void Init(Exception exception, ErrorCodeHelp help, bool exitOnClose)
    {
        _help = help;
        _exitOnClose = exitOnClose;
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        lblTitle.StringValue = _help.Title;
        lblText.StringValue = _help.Text;
        // Closed by any path, the dialog ends the program when asked to.
        Window.WillClose += (_, _) =>
        {
            if (_exitOnClose)
                _applicationController.ExitAsync().Forget();
        };
    }

    [Outlet]
    private NSTextField lblTitle { get; set; } = null!;

    [Outlet]
    private NSTextField lblText { get; set; } = null!;

    [Action("OnClose:")]
    private void OnClose(NSObject sender) => Window.Close();
}
