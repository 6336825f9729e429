/*
 * Runs a macOS configuration wizard window. It builds the wizard's step state from the
 * configuration service, then moves through pages whenever the positive button, the negative
 * button or a close request asks for a step. Each step runs under one async lock and asks the
 * current page for a response. That response either closes the window (finish or cancel) or
 * activates the next page, wires the page's command callbacks to the overlay and buttons, and
 * swaps the page into the content area on the main thread. OnDeleteEvent reads the outcome fields
 * _configurationSuccess and _shutdown to decide whether the window may actually close.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Mac.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;
using ManicTime.Mac.ConfigurationWizard.PublishSettingsView;
using ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

namespace ManicTime.Mac.ConfigurationWizard
{
    [Register("ConfigurationWizardShellViewController")]
    public class ConfigurationWizardShellViewController : NSWindowController
    {
        #region Private Variables

        /// <summary>
        /// Stays null while the wizard is running; set to true on a Finish response and false on a
        /// Cancel response. OnDeleteEvent treats null as "no outcome yet".
        /// </summary>
        private bool? _configurationSuccess;
        /// <summary>
        /// Set on a Cancel response during first run when the resulting licence is not valid; makes
        /// OnDeleteEvent ask for confirmation before exiting the application.
        /// </summary>
        private bool _shutdown;
        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Cancelled by OnCancelTask when it is non-null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationTokenSource _revokeViewCommandsCancellationTokenSource;

        private readonly ConfigurationWizardController _configurationWizardController;
        private readonly CloudLicenseService _cloudLicenseService;
        private readonly CloudClient _cloudClient;
        private readonly TestServerConnection _testServerConnection;
        private readonly ILU _lu;
        private readonly IApplicationController _applicationController;
        private readonly ErrorService _errorService;

        /// <summary>
        /// Replaced after every step with the state the current page returns; it supplies the
        /// current page, the button layout and the configuration state.
        /// </summary>
        private ConfigurationControllerState _controllerState;
        private ConfigurationMode _configurationMode;
        private ConfigurationOpenReason _openReason;

        private NSViewController _currentConfigurationViewModel;
        public NSViewController CurrentConfigurationViewModel
        {
            get => _currentConfigurationViewModel;
            set
            {
                // Assigning the same controller again does nothing, so the window is not resized
                // or re-laid out. Assigning null only clears the field and leaves the displayed
                // page in place.
                if (_currentConfigurationViewModel == value)
                    return;
                _currentConfigurationViewModel = value;

                if (_currentConfigurationViewModel != null)
                    SetContentViewController(_currentConfigurationViewModel);
            }
        }

        private ConfigurationButtons _buttonConfiguration;
        public ConfigurationButtons ButtonConfiguration
        {
            get => _buttonConfiguration;
            set
            {
                if (_buttonConfiguration == value)
                    return;

                // Applies titles and visibility at once, so this must be set on the main thread,
                // as DoMoveNextAsync does.
                _buttonConfiguration = value;
                SetButtonContent(_buttonConfiguration);
            }
        }

        private ProgressOverlay _overlay;

        /// <summary>
        /// Serializes steps, so two clicks, or a click and a close request, never run
        /// OnRequestNextStepAsync on the same state at the same time. OnCancel also probes it to
        /// detect a step in progress.
        /// </summary>
        private readonly AsyncLock _moveNextLock = new AsyncLock();
        /// <summary>
        /// Filled by a page that implements IConfigurationViewCommandInvoker, which receives it by
        /// ref in SetInvokeCommands; OnCancelTask raises it so that page can stop its own work.
        /// </summary>
        private event EventHandler _onCancelTaskHandler;

        #endregion

        #region View Related

        #region Constructors

        // Called when created from unmanaged code
        public ConfigurationWizardShellViewController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ConfigurationWizardShellViewController(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        /// Loads the ConfigurationWizardShellView nib and only stores the dependencies; no UI work
        /// happens until WindowDidLoad.
        /// </summary>
        public ConfigurationWizardShellViewController(
            ConfigurationService configurationService,
            ConfigurationWizardController configurationWizardController,
            CloudLicenseService cloudLicenseService,
            CloudClient cloudClient,
            TestServerConnection testServerConnection,
            ILU lu,
            IApplicationController applicationController,
            ErrorService errorService)
            : base("ConfigurationWizardShellView")
        {
            _configurationService = configurationService;
            _configurationWizardController = configurationWizardController;
            _cloudLicenseService = cloudLicenseService;
            _cloudClient = cloudClient;
            _testServerConnection = testServerConnection;
            _lu = lu;
            _applicationController = applicationController;
            _errorService = errorService;
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        private void SetRefreshing(bool value)
        {
            _overlay.SetRefreshing(value);
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // The overlay covers the window's content view and starts out refreshing, so progress
            // shows while the state is built on a background thread.
            _overlay = new ProgressOverlay(Window.ContentView);
            _overlay.OnProgressCancelled += OverlayOnProgressCancelled;
            btnPositive.Activated += BtnPositiveOnActivated;
            btnNegative.Activated += BtnNegativeOnActivated;
            SetRefreshing(true);

            // Next/Cancel is shown before any page exists; a step's own button layout replaces it
            // later.
            SetButtonContent(ConfigurationButtons.NextCancel);

            // reset controller state and, once it succeeded, do the first MoveNext. A finished step has
            // set Next for its page; otherwise Next is enabled here and the step's fault is logged.
            Task.Run(ResetControllerState)
                .ContinueWith(_ => DoMoveNextAsync(ConfigurationRequestAction.NextStep), TaskContinuationOptions.OnlyOnRanToCompletion)
                .Unwrap()
                .ContinueWith(step =>
                {
                    InvokeOnMainThread(() =>
                    {
                        btnPositive.Enabled = true;
                    });
                    return step;
                }, TaskContinuationOptions.NotOnRanToCompletion)
                .Unwrap()
                .Forget();
        }

        public override void Close()
        {
            // Handlers are removed before the overlay is disposed and nulled, because
            // SetRefreshing would otherwise dereference the nulled _overlay.
            btnPositive.Activated -= BtnPositiveOnActivated;
            btnNegative.Activated -= BtnNegativeOnActivated;
            _overlay.OnProgressCancelled -= OverlayOnProgressCancelled;

            _overlay.Dispose();
            _overlay = null;

            base.Close();
        }

        /// <summary>
        /// The user stopped the progress overlay: hide it, then signal the active page and the
        /// token source.
        /// </summary>
        private void OverlayOnProgressCancelled(object sender, EventArgs args)
        {
            SetRefreshing(false);
            OnCancelTask();
        }

        private void SetContentViewController(NSViewController currentView)
        {
            // Only subviews implementing IConfigurationWizardView are removed, so any other
            // subviews of contentView stay.
            contentView.Subviews.OfType<IConfigurationWizardView>().Cast<NSView>().Each(view =>
            {
                view.RemoveFromSuperview();
            });

            var nsSubView = currentView.View;
            // The window content is the page's size plus 50 points of height. For example, a
            // 400×300 page gives a 400×350 content area, and y = 350 − 300 = 50 places the page at
            // the top, since AppKit's origin is bottom-left.
            var contentSize = new CGSize(nsSubView.Frame.Width, nsSubView.Frame.Height + 50);
            Window.SetContentSize(contentSize);
            var contentFrame = new CGRect(
                x: 0,
                y: contentSize.Height - nsSubView.Frame.Height,
                width: nsSubView.Frame.Width,
                height: nsSubView.Frame.Height
            );

            contentView.Frame = contentFrame;
            // With autoresizing off, the page keeps its own frame when contentView is resized.
            contentView.AutoresizesSubviews = false;
            contentView.AddSubview(currentView.View);
            contentView.WantsLayer = true;
        }

        #endregion

        #region Button Click Callbacks

        private void BtnNegativeOnActivated(object sender, EventArgs e)
        {
            OnConfigurationRequest(ConfigurationRequestAction.Cancel);
        }

        private void BtnPositiveOnActivated(object sender, EventArgs e)
        {
            OnConfigurationRequest(ConfigurationRequestAction.NextStep);
        }

        /// <summary>
        /// Both button handlers end up here; any value other than NextStep or Cancel throws.
        /// </summary>
        private void OnConfigurationRequest(ConfigurationRequestAction request)
        {
            switch (request)
            {
                case ConfigurationRequestAction.NextStep:
                    OnNextStep();
                    break;
                case ConfigurationRequestAction.Cancel:
                    OnCancel();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(request), request, null);
            }
        }

        #endregion

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run. It builds the initial state for the
        /// stored mode and open reason. On failure it logs, shows the error on the main thread and
        /// rethrows, so the OnlyOnRanToCompletion continuation in WindowDidLoad skips the first
        /// step.
        /// </summary>
        private void ResetControllerState()
        {
            CurrentConfigurationViewModel = null;
            ConfigurationState configurationState;
            try
            {
                configurationState = _configurationService.InitializeState(_configurationMode, _openReason);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                ShowError(e);
                throw;
            }

            // Passes one factory per page in this order. Each factory wraps construction in
            // InvokeOnMainThread, so an AppKit controller can be created from the background
            // thread a step runs on.
            _controllerState = ConfigurationControllerState.Create(configurationState, new Func<IConfigurationView>[]
            {
                () => InvokeOnMainThread(()
                    => new ConfigurationSourceViewController(_configurationService)),
                () => InvokeOnMainThread(()
                    => new LocalLicenseViewController(_configurationService, _lu)),
                () => InvokeOnMainThread(()
                    => new CloudCredentialsViewController(_configurationService, _cloudLicenseService, _cloudClient)),
                () => InvokeOnMainThread(()
                    => new DeviceSelectionViewController(Window, _configurationService)),
                () => InvokeOnMainThread(()
                    => new PublishSettingsViewController(_configurationService)),
                () => InvokeOnMainThread(()
                    => new ServerCredentialsViewController(_configurationService, _testServerConnection, _errorService)),
                () => InvokeOnMainThread(()
                    => new FinishConfigurationViewController(_configurationService)),
            });
        }

        /// <summary>
        /// Relies on NSObject.InvokeOnMainThread blocking until the delegate has run, so result is
        /// assigned before it is returned.
        /// </summary>
        private T InvokeOnMainThread<T>(Func<T> action) where T : IConfigurationView
        {
            T result = default(T);
            InvokeOnMainThread(() =>
            {
                result = action();
            });
            return result;
        }

        private async Task DoMoveNextAsync(ConfigurationRequestAction requestAction)
        {
            IConfigurationView nextView;

            // Because of ConfigureAwait(false), the rest runs on the thread pool, so every UI
            // access below goes through InvokeOnMainThread. Disposing at the end of the using
            // block releases the lock.
            using (await _moveNextLock.TryLockAsync().ConfigureAwait(false))
            {
                // A step needs a state with a current page; if the reset failed or has not run
                // yet, the step throws.
                if (_controllerState?.CurrentView == null)
                    throw new InvalidOperationException("Current configuration view model is null.");


                ConfigurationResponseAction responseAction;

                (responseAction, nextView, _controllerState) = await _controllerState.CurrentView.OnRequestNextStepAsync(requestAction).ConfigureAwait(false);

                switch (responseAction)
                {
                    case ConfigurationResponseAction.Next:
                        break;
                    case ConfigurationResponseAction.Finish:
                        _configurationSuccess = true;
                        CloseWindow();
                        return;
                    case ConfigurationResponseAction.Cancel:
                        _configurationSuccess = false;
                        // Leaving the first run with no valid licence asks before shutting down.
                        _shutdown = _configurationMode == ConfigurationMode.FirstRun && !License.StatusOf(_controllerState.State.CurrentLicense).IsValid();
                        // Cancellation is signalled before the window closes, so work started by
                        // the page is told to stop first.
                        OnCancelTask();
                        CloseWindow();
                        return;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(responseAction), responseAction, null);
                }
            }


            // The page can set this through the callback during activation; when it is set, Next
            // stays disabled afterwards.
            bool overrideNextStepCommand = false;
            if (nextView is IConfigurationViewCommandInvoker invoker)
                invoker.SetInvokeCommands(v => InvokeOnMainThread(() => SetRefreshing(v)), ref _onCancelTaskHandler, c => InvokeOnMainThread(() => c(btnPositive)), c => InvokeOnMainThread(() => c(btnNegative)));

            // Activation runs after the lock has been released.
            await nextView.OnActivatedAsync(
                overrideNextStepCommand: _ => overrideNextStepCommand = true).ConfigureAwait(false);

            // restore button enabled state
            InvokeOnMainThread(() =>
            {
                btnPositive.Enabled = !overrideNextStepCommand;
                btnNegative.Enabled = true;
                SetRefreshing(false);
            });

            InvokeOnMainThread(() =>
            {
                // The button layout changes only when the new state carries one; otherwise the
                // previous buttons stay.
                if (_controllerState.ButtonConfiguration.HasValue)
                    ButtonConfiguration = _controllerState.ButtonConfiguration.Value;
                // The page is swapped in last, after its buttons have been set.
                CurrentConfigurationViewModel = (NSViewController)nextView;
            });
        }

        /// <summary>
        /// An async void button handler: nothing awaits it, so control returns to the run loop at
        /// once.
        /// </summary>
        private async void OnNextStep()
        {
            await DoMoveNextAsync(ConfigurationRequestAction.NextStep);
        }

        private async void OnCancel()
        {
            // The lock is probed with a zero timeout. A null result means a step is running, so
            // only its work is signalled to stop. Otherwise the probe is released at once and
            // Cancel runs as a full step, which takes the lock again.
            using (var heldLock = await _moveNextLock.TryLockAsync(TimeSpan.Zero).ConfigureAwait(false))
            {
                if (heldLock == null)
                {
                    OnCancelTask();
                    return;
                }
            }

            await DoMoveNextAsync(ConfigurationRequestAction.Cancel);
        }

        /// <summary>
        /// Exposes the window with its concrete shell type, which the device selection page and the
        /// confirm box receive.
        /// </summary>
        public new ConfigurationWizardShellView Window => (ConfigurationWizardShellView)base.Window;

        /// <summary>
        /// Maps each layout to titles and visibility. CancelHidden hides the positive button and
        /// shows Cancel; Hidden hides the positive button but keeps the negative one as Exit.
        /// </summary>
        private void SetButtonContent(ConfigurationButtons buttons)
        {
            switch (buttons)
            {
                case ConfigurationButtons.NextCancel:
                    btnPositive.Title = "Next";
                    btnPositive.Hidden = false;

                    btnNegative.Title = "Cancel";
                    btnNegative.Hidden = false;
                    break;

                case ConfigurationButtons.OkCancel:
                    btnPositive.Title = "Ok";
                    btnPositive.Hidden = false;

                    btnNegative.Title = "Cancel";
                    btnNegative.Hidden = false;
                    break;

                case ConfigurationButtons.OkHidden:
                    btnPositive.Title = "Ok";
                    btnPositive.Hidden = false;

                    btnNegative.Title = string.Empty;
                    btnNegative.Hidden = true;
                    break;

                case ConfigurationButtons.CancelHidden:
                    btnPositive.Title = string.Empty;
                    btnPositive.Hidden = true;

                    btnNegative.Title = "Cancel";
                    btnNegative.Hidden = false;
                    break;

                case ConfigurationButtons.OkCloseWindow:
                    btnPositive.Title = "Ok";
                    btnPositive.Hidden = false;

                    btnNegative.Title = "Exit";
                    btnNegative.Hidden = false;
                    break;

                case ConfigurationButtons.NextCloseWindow:
                    btnPositive.Title = "Next";
                    btnPositive.Hidden = false;

                    btnNegative.Title = "Exit";
                    btnNegative.Hidden = false;
                    break;

                case ConfigurationButtons.Hidden:
                    btnPositive.Title = string.Empty;
                    btnPositive.Hidden = true;

                    btnNegative.Title = "Exit";
                    btnNegative.Hidden = false;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(buttons), buttons, null);
            }
        }

        /// <summary>
        /// Stores the mode and open reason that ResetControllerState reads, so it should run before
        /// the window loads.
        /// </summary>
        public void Initialize(ConfigurationMode configurationMode, ConfigurationOpenReason configurationOpenReason)
        {
            _configurationMode = configurationMode;
            _openReason = configurationOpenReason;
        }

        private void ShowError(Exception e)
        {
            // Marshalled to the main thread because it is called from the background reset.
            InvokeOnMainThread(() =>
            {
                _errorService.ShowError(e, false);
            });
        }

        /// <summary>
        /// Order: the page's own cancel handler, then the token source, then hiding the overlay on
        /// the main thread, since this is called from both background and main threads.
        /// </summary>
        private void OnCancelTask()
        {
            _onCancelTaskHandler?.Invoke(this, EventArgs.Empty);
            _cancellationTokenSource?.Cancel();

            InvokeOnMainThread(() =>
            {
                SetRefreshing(false);
            });
        }

        private void CloseWindow()
        {
            // PerformClose acts like a click on the close button, so the window's close handling
            // runs, unlike calling Close directly.
            InvokeOnMainThread(() => { Window.PerformClose(this); });
        }


        /// <summary>
        /// Returns whether the window may close. With no outcome yet, it starts a step and refuses;
        /// that step's Finish or Cancel calls CloseWindow again, and by then the outcome is set.
        /// </summary>
        public bool OnDeleteEvent(Action<bool> setIsShuttingDown)
        {
            if (!_configurationSuccess.HasValue)
            {
                DoMoveNextAsync(
                    _controllerState.ButtonConfiguration switch
                    {
                        ConfigurationButtons.OkCloseWindow => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.NextCloseWindow => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.NextCancel => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.OkCancel => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.CancelHidden => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.Hidden => ConfigurationRequestAction.Cancel,
                        ConfigurationButtons.OkHidden => ConfigurationRequestAction.NextStep,
                        _ => throw new ArgumentOutOfRangeException()
                    })
                .Forget();

                return false;
            }

            if (_shutdown)
            {
                // Refuses the close now; the decision is made in the response callback.
                WindowHelper.ShowConfirmBox(
                    Window,
                    title: "License type not selected",
                    message: "You have not selected license type. This will shutdown ManicTime.\nAre you sure you want to continue?",
                    onResponse: response =>
                    {
                        // Response 0 is the Yes branch: the caller is told a shutdown is under
                        // way, then the window closes on the main thread and the application exit
                        // starts.
                        if (response == 0)
                        {
                            setIsShuttingDown(true);
                            InvokeOnMainThread(Close);
                            _applicationController.ExitAsync().Forget();
                        }
                        else
                        {
                            // No: back to the wizard with no outcome.
                            (_configurationSuccess, _shutdown) = (null, false);
                        }
                    },
                    "Yes",
                    "No");
                return false;
            }

            return true;
        }

        [Outlet]
        private NSButton btnNegative { get; set; }

        [Outlet]
        private NSButton btnPositive { get; set; }

        [Outlet]
        private NSView contentView { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so a repeated call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnNegative != null)
            {
                btnNegative.Dispose();
                btnNegative = null;
            }

            if (btnPositive != null)
            {
                btnPositive.Dispose();
                btnPositive = null;
            }

            if (contentView != null)
            {
                contentView.Dispose();
                contentView = null;
            }
        }
    }
}
