/*
 * Drives the cloud sign-in page of the configuration wizard: when the view appears it starts an
 * OpenID Connect login shown in the embedded web view, and on success it stores the returned
 * tokens and presses the wizard's Next button itself. ConfirmAsync later hands the stored data to
 * the configuration service. Each login attempt runs off the main thread under its own
 * cancellation source from ReserveListenerScope, which cancels any earlier attempt, and hiding the
 * view cancels the current one. A failed login shows a Cancel/Retry box that either presses Cancel
 * or starts a new attempt. SetInvokeCommands must supply the Next and Cancel callbacks before an
 * attempt finishes.
 */
using AppKit;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Foundation;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.UiCore.ViewModel;
using ManicTime.Client.UiCore.MacOs.Browser;
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using WebKit;
using Disposable = Oblatix.ManicTime.Shared.Disposable;
using TaskExtensions = Oblatix.ManicTime.Shared.TaskExtensions;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
    public partial class CloudCredentialsViewController : NSViewController, ICloudCredentialsConfigurationView, IConfigurationViewCommandInvoker
    {
        /// <summary>
        /// Set only by the service-taking constructor; the IntPtr and NSCoder constructors leave
        /// these three fields null.
        /// </summary>
        private readonly ConfigurationService _configurationService;
        private readonly CloudLicenseService _cloudLicenseService;
        private readonly CloudClient _cloudClient;
        /// <summary>
        /// Lock object held for the lifetime of each login attempt; it is entered and exited only
        /// on the main thread.
        /// </summary>
        private readonly object _invocationCancellationSyncRoot = new object();

        /// <summary>
        /// Wizard callbacks that hand this page the Next or Cancel button, stored by
        /// SetInvokeCommands and called when an attempt ends.
        /// </summary>
        private Action<Action<NSButton>> _invokeNextCommand;
        private Action<Action<NSButton>> _invokeCancelCommand;

        /// <summary>
        /// Result of the last finished attempt, read by ConfirmAsync; null until a login succeeds,
        /// and reset to null by a user-cancelled or token-cancelled attempt.
        /// </summary>
        private CloudAuthorizationData _authorizationData;
        /// <summary>
        /// Source of the attempt in progress, replaced by each ReserveListenerScope call and
        /// cleared when that attempt's scope is disposed.
        /// </summary>
        private CancellationTokenSource _invocationCancellationTokenSource;
        
        public CloudCredentialsViewController(IntPtr handle) : base(handle) => Initialize();

        [Export ("initWithCoder:")]
        public CloudCredentialsViewController (NSCoder coder) : base (coder) => Initialize ();

        /// <summary>
        /// Loads the page from the nib named "CloudCredentialsView" in the main bundle.
        /// </summary>
        public CloudCredentialsViewController(ConfigurationService configurationService, CloudLicenseService cloudLicenseService,
            CloudClient cloudClient)
            : base("CloudCredentialsView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _cloudLicenseService = cloudLicenseService;
            _cloudClient = cloudClient;
            Initialize();
        }

        void Initialize()
        {
        }
        
        public override void ViewWillAppear ()
        {
            base.ViewWillAppear ();
            // Links that ask for a new window are sent to the system browser instead of the
            // embedded view; the window lookup is deferred because View.Window can change after
            // this point.
            cloudWebView.UIDelegate = new OpenTargetBlankUrlsWithDefaultBrowserDelegate(() => View.Window);
            // Every appearance starts a fresh login attempt, and any attempt still running is
            // cancelled inside ReserveListenerScope.
            InvokeCloudAuthorizationViewModel();
        }
        
        public override void ViewWillDisappear ()
        {
            // Cancels the running login and any blocked wait on the error dialog, so the attempt
            // ends as cancelled or returns null.
            _invocationCancellationTokenSource?.Cancel();
            base.ViewWillDisappear ();
        }

        public new CloudCredentialsView View => (CloudCredentialsView)base.View;

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state,
            CancellationToken cancellationToken)
        {
            // The new state is discarded; only the buttons and response shape the result.
            var (newState, buttons, response) = _configurationService.ConfigureCredentialsView(state);
            return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(buttons, response));
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Authorization must have completed successfully first; it stays null while login is
            // pending, after "UserCancel" and after the attempt's token is cancelled.
            if (_authorizationData == null)
            {
                throw new InvalidOperationException();
            }
            
            return await _configurationService.ConfirmCloudCredentialsViewAsync(state, _authorizationData, cancellationToken).ConfigureAwait(false);
        }

        public bool OverridesNextCommand => true;

        /// <summary>
        /// Only the Next and Cancel callbacks are kept; setIsRefreshing and onTaskCancel are not
        /// used by this page.
        /// </summary>
        public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
        {
            _invokeNextCommand = invokeNextCommand;
            _invokeCancelCommand = invokeCancelCommand;
        }
        
        private void OnAuthorizationComplete(CloudAuthorizationData authorizationData)
        {
            _authorizationData = authorizationData;
            // A null result leaves the page on screen without pressing any button, so the user
            // stays on the login.
            if (authorizationData == null)
            {
                return;
            }
            
            // Enables Next before clicking it, because the click is made for the user as soon as
            // the login succeeds.
            _invokeNextCommand(button =>
            {
                button.Enabled = true;
                button.PerformClick(this);
            });
        }
        
        private void InvokeCloudAuthorizationViewModel()
        {
            var existingCloudLicense = _cloudLicenseService.GetLicense();

            // The attempt is fire-and-forget: a cancelled task clicks Cancel, and any other
            // outcome passes task.Result to OnAuthorizationComplete.
            TaskExtensions.Forget(AuthorizeAsync(existingCloudLicense)
                .ContinueWith(
                    task =>
                    {
                        if (task.IsCanceled)
                        {
                            _invokeCancelCommand(button =>
                            {
                                button.PerformClick(this);
                            });
                        }
                        else
                        {
                            OnAuthorizationComplete(task.Result);
                        }
                    }));
        }

        public async Task<CloudAuthorizationData> AuthorizeAsync(CloudLicense existingCloudLicense)
        {
            // Moves the rest of the method onto a pool thread, because it later blocks on the
            // error dialog, whose callback needs the main thread free.
            await Task.Delay(1).ConfigureAwait(false);

            using (ReserveListenerScope(out var cancellationToken))
            {
                // A placeholder page is shown until the login browser supplies its URL.
                var loadingHtmlTemplate = OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate(
                    "Login to ManicTime",
                    "Connecting... please wait.");
                
                InvokeOnMainThread(() =>
                {
                    cloudWebView.LoadHtmlString(new NSString(loadingHtmlTemplate), null);
                });

                // The browser loads each URL it is given into the embedded view on the main
                // thread, and it is given the email of any existing license, or null.
                var browser = new OIDCAuthenticationBrowser(
                    url =>
                    {
                        InvokeOnMainThread(() =>
                        {
                            cloudWebView.LoadRequest(new NSUrlRequest(new NSUrl(url)));
                        }); 
                    }, 
                    cancellationToken, 
                    existingCloudLicense?.Email);

                LoginResult loginResult = null;
                try
                {
                    loginResult = await _cloudClient
                        .LoginAsync(
                            browser,
                            "http://localhost:4005",
                            cancellationToken)
                        .ConfigureAwait(false);

                    if (loginResult.IsError)
                    {
                        // A user cancel returns null instead of raising the retry dialog.
                        if (loginResult.Error == "UserCancel")
                        {
                            return null;
                        }
                        
                        throw new Exception($"Cloud Authorization failed with '{loginResult.Error}'");
                    }

                    var userIdentity = loginResult.User?.Identity;
                    if (userIdentity == null)
                    {
                        throw new InvalidOperationException("User Identity is not set.");
                    }
                    if (!userIdentity.IsAuthenticated)
                    {
                        throw new InvalidOperationException($"User Identity '{userIdentity.Name}' is unauthenticated.");
                    }

                    return new CloudAuthorizationData(
                        loginResult.AccessToken,
                        loginResult.RefreshToken,
                        loginResult.AccessTokenExpiration,
                        loginResult.AuthenticationTime,
                        userIdentity.Name);
                }
                catch (TaskCanceledException ex) when (ex.CancellationToken == cancellationToken)
                {
                    return null;
                }
                catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
                {
                    return null;
                }
                catch (Exception e)
                {
                    Oblatix.ManicTime.Shared.Logging.ApplicationLog.WriteError(e);

                    var isCancel = false;
                    // Lets this pool thread wait for the answer from the dialog, whose callback
                    // runs on the main thread.
                    var mre = new ManualResetEventSlim(false);

                    InvokeOnMainThread(() =>
                    {
                        View.Window.ShowConfirmBox(
                            "Connection failed",
                            "There was an error configuring your cloud subscription. Please login again.",  
                            buttonIndex =>
                            {
                                // Index 0 is the first entry of the button array, "Cancel";
                                // choosing "Retry" (index 1) leaves isCancel false.
                                if (buttonIndex == 0)
                                {
                                    isCancel = true;
                                }

                                mre.Set();
                            },
                            new[] { "Cancel", "Retry" });
                    });

                    // If the token is cancelled while the dialog is open, Wait throws
                    // OperationCanceledException and the task ends as cancelled.
                    mre.Wait(cancellationToken);
                    if (isCancel)
                    {
                        // Ends the task as cancelled, so the continuation in
                        // InvokeCloudAuthorizationViewModel clicks the wizard's Cancel button.
                        throw new OperationCanceledException();
                    }
                }

                // Reached only after "Retry". The new attempt starts inside this attempt's scope,
                // so its ReserveListenerScope cancels this attempt's source and re-enters the lock
                // on the main thread, which Monitor allows for the thread that already holds it.
                return await AuthorizeAsync(existingCloudLicense);
            }
        }
        
        private IDisposable ReserveListenerScope(out CancellationToken cancellationToken)
        {
            // Only one attempt keeps a live token: starting a new one cancels the previous one.
            if (_invocationCancellationTokenSource != null && !_invocationCancellationTokenSource.IsCancellationRequested)
            {
                _invocationCancellationTokenSource.Cancel();
            }

            // The lock is taken on the main thread so that the matching Exit on disposal runs on
            // the same thread, as Monitor requires.
            InvokeOnMainThread(() =>
            {
                Monitor.Enter(_invocationCancellationSyncRoot);
            });

            // The local copy is captured so that disposal touches only this attempt's source, even
            // after the field holds a newer one.
            var cancellationTokenSource = _invocationCancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;

            return new Disposable(() =>
            {
                // Disposes this attempt's own source; the field is cleared only while it still holds
                // it, so a later attempt's source stays there to be cancelled.
                Interlocked.CompareExchange(ref _invocationCancellationTokenSource, null, cancellationTokenSource);
                cancellationTokenSource.Dispose();

                InvokeOnMainThread(() =>
                {
                    Monitor.Exit(_invocationCancellationSyncRoot);
                });
            });
        }
    }


    internal class OpenTargetBlankUrlsWithDefaultBrowserDelegate : WKUIDelegate
    {
        private readonly Func<NSWindow> _getWindowInstance;

        public OpenTargetBlankUrlsWithDefaultBrowserDelegate(Func<NSWindow> getWindowInstance)
        {
            _getWindowInstance = getWindowInstance;
        }

        public override WKWebView CreateWebView (WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            // A null target frame means the page asked for a new window, such as a target=_blank
            // link; the URL opens in the default browser and the wizard window is minimized.
            if (navigationAction.TargetFrame == null)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                _getWindowInstance().Miniaturize(this);
            }

            // Returning null means no new web view is created, so the embedded view never opens
            // extra windows.
            return null;
        }
    }    
}
