/*
 * Chooses which error dialog to show for an exception. If the exception carries a known error code
 * and the resource cache returns English help for it, a "nice" error window is built and opened.
 * Otherwise a send-error window is opened so the user can report the problem. Both windows come
 * from factory delegates and receive the exitOnClose flag.
 */
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Licensing;
using ManicTime.Mac;
using ManicTime.Mac.SendErrorView;

namespace ManicTime.Client.Tracker.Mac;

public class ErrorService
{
    private readonly Func<SendErrorViewController> _sendErrorViewController;
    private readonly Func<NiceErrorViewController> _niceErrorViewController;
    private readonly ErrorCodeResourceCache _errorCodeResourceCache;

    public ErrorService(
        Func<SendErrorViewController> sendErrorViewController,
        Func<NiceErrorViewController> niceErrorViewController,
        ErrorCodeResourceCache errorCodeResourceCache)
    {
        _sendErrorViewController = sendErrorViewController;
        _niceErrorViewController = niceErrorViewController;
        _errorCodeResourceCache = errorCodeResourceCache;
    }

    public void ShowError(Exception exception, bool exitOnClose = false)
    {
        // Check whether this is a known error code
        var exceptionInfo = Oblatix.ManicTime.Shared.ExceptionInfo.Create(exception);
        // Exceptions without error-code info skip the lookup and go straight to the send-error
        // dialog.
        if (exceptionInfo.ErrorCodeInfo != null)
        {
            var filter = ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(
                exceptionInfo.ErrorCodeInfo,
                Oblatix.ManicTime.Shared.SystemInformation.SystemInfo.Current,
                License.Current);

            // The filter combines the error code, the current system info and the current license.
            // If the cache is null, or no help matches, resource is null and the code falls
            // through to the send-error dialog.
            var resource = _errorCodeResourceCache?.GetHelp(filter, "en");
            if (resource != null)
            {
                // Show a nice error
                var niceErrorViewController = _niceErrorViewController.Invoke();
                // Each call builds a fresh controller from the factory; exitOnClose is passed
                // through unchanged.
                niceErrorViewController.Init(exception, resource, exitOnClose);
                WindowHelper.OpenTopWindow(niceErrorViewController, null);
                // Returning here keeps the send-error dialog from opening as well.
                return;
            }
        }

        // Show the standard error dialog prompting to submit feedback
        var sendErrorViewController = _sendErrorViewController.Invoke();
        // The send-error dialog receives only the exception and the flag, with no help resource.
        sendErrorViewController.Init(exception, exitOnClose);
        WindowHelper.OpenTopWindow(sendErrorViewController, null);
    }
}
