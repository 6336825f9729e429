/*
 * Shows an exception in a window, lets the user add an email and a comment, and sends them as an
 * error report. The caller builds the controller with settings, an application controller and
 * optional factories, then calls Init with the exception before the window loads, because
 * AwakeFromNib reads that exception. Send saves the report and remembers the email. Both Send and
 * Cancel close the window, and closing disposes the controller. Either action exits the
 * application unless Init turned that off.
 */
namespace ManicTime.Client.Tracker.Mac;

using AppKit;
using ApplicationControlling;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.SystemInformation;
using Foundation;
using Licensing;

[Register("SendErrorViewController")]
public class SendErrorViewController : NSWindowController
{
    /// <summary>
    /// Defaults to true, so without a call to Init, Cancel or a finished send also exits the
    /// application.
    /// </summary>
    private bool _exitOnClose = true;

    public SendErrorViewController(nint handle) : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public SendErrorViewController(NSCoder coder) : base(coder)
    {
        Initialize();
    }

    /// <summary>
    /// Each factory call is wrapped so that a throwing factory is only logged; the constructor
    /// still finishes.
    /// </summary>
    public SendErrorViewController(GlobalAppSettings globalAppSettings, IApplicationController applicationController, Func<ILR>? lr = null,
        Func<ErrorReportService>? createErrorReportService = null) : base("SendErrorView")
    {
        try
        {
            _lr = lr?.Invoke();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }

        try
        {
            _errorReportService = createErrorReportService?.Invoke();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }

        // Falls back to a service built with null when no factory was given or it threw, so
        // SendErrorReport always has a service to call.
        _errorReportService ??= new ErrorReportService(null);

        _applicationController = applicationController;

        _globalAppSettings = globalAppSettings;

        Initialize();
    }

    [Outlet]
    private NSProgressIndicator? ctrlProgressIndicator { get; set; }

    [Outlet]
    private NSScrollView? tbComment { get; set; }

    [Outlet]
    private NSTextField? tbEmail { get; set; }

    [Outlet]
    private NSScrollView? tbError { get; set; }

    [Action("OnCancel:")]
    private void OnCancel(NSObject sender)
    {
        Window.Close();
        if (_exitOnClose)
        {
            _applicationController.ExitAsync();
        }
    }

    [Action("OnSend:")]
    private void OnSend(NSObject sender)
    {
        SendErrorReport().Forget();
    }

    private void ReleaseDesignerOutlets()
    {
        if (tbComment != null)
        {
            tbComment.Dispose();
            tbComment = null;
        }

        if (tbEmail != null)
        {
            tbEmail.Dispose();
            tbEmail = null;
        }

        if (tbError != null)
        {
            tbError.Dispose();
            tbError = null;
        }

        if (ctrlProgressIndicator != null)
        {
            ctrlProgressIndicator.Dispose();
            ctrlProgressIndicator = null;
        }
    }

    private void Initialize()
    {
    }

    /// <summary>
    /// Must run before the nib loads, since AwakeFromNib reads the exception through a non-null
    /// assertion.
    /// </summary>
    public void Init(Exception exception, bool exitOnClose)
    {
        _exception = exception;
        _exitOnClose = exitOnClose;
    }

    /// <summary>
    /// The cast fails unless the nib's window is a SendErrorView.
    /// </summary>
    public new SendErrorView Window => (SendErrorView)base.Window;

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();

        // A stored address pre-fills the field; a missing or empty setting leaves the field as
        // designed.
        var email = _globalAppSettings.GetSnapshot().Get("errorReports.email");
        if (!string.IsNullOrEmpty(email))
        {
            tbEmail!.StringValue = email;
        }

        ((NSTextView)tbError!.DocumentView!).Value = _exception!.ToString();
        ((NSTextView)tbError.DocumentView).Editable = false;
        // Any close, including the one in SendErrorReport, disposes this controller.
        Window.WillClose += (_, _) =>
        {
            Dispose();
        };
    }

    private async Task SendErrorReport()
    {

        try
        {
            ctrlProgressIndicator!.Hidden = false;

            // The version gets an "M" prefix, and the license string is empty when no _lr was
            // created.
            await _errorReportService.SaveAsync(
                ExceptionInfo.Create(_exception!).MustNotBeNull(), "M" + SystemInfo.Current.ApplicationVersion, tbEmail!.StringValue,
                ((NSTextView)tbComment!.DocumentView.MustNotBeNull()).Value, _lr?.GetLicenseString() ?? string.Empty, CancellationToken.None);
            // Runs only after SaveAsync succeeds; if it throws, the catch logs the error and the
            // email is not remembered.
            await SaveEmail(tbEmail!.StringValue);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
        finally
        {
            // Success and failure end the same way: the window closes and the exit rule matches
            // Cancel.
            ctrlProgressIndicator!.Hidden = true;
            Window.Close();
            if (_exitOnClose)
            {
                _applicationController.ExitAsync().Forget();
            }
        }
    }

    private async Task SaveEmail(string email)
    {
        // Skips saving for a blank field, so a stored address is never replaced by an empty one.
        if (_globalAppSettings == null || string.IsNullOrEmpty(email))
        {
            return;
        }

        using var updater = await _globalAppSettings.GetUpdaterAsync();
        // The change is written only by CommitAsync, and the updater is disposed when the method
        // returns.
        updater.Update("errorReports.email", email);
        await updater.CommitAsync();
    }

    private GlobalAppSettings? _globalAppSettings;
    private Exception? _exception;
    private ILR? _lr;
    private readonly ErrorReportService? _errorReportService;
    private IApplicationController? _applicationController;
}
