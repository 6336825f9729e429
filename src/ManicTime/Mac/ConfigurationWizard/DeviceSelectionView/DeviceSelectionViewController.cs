/*
 * Runs one macOS wizard page where the user publishes this machine either as a new device or as an
 * existing one picked from a table of server environments. ConfigureAsync asks
 * ConfigurationService for the page's preferences and answers any prompt by showing a box on the
 * main thread while the calling thread waits, then calls itself again once the user agrees.
 * ViewWillAppear builds the table from those preferences, so ConfigureAsync has to have run first.
 * The radio buttons enable or disable the table, and a row selection records its environment id.
 * ConfirmAsync passes the radio choice and the selected id to the service and may ask a takeover
 * question, retrying after a Yes. ViewWillDisappear undoes what ViewWillAppear attached.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared.TimeProviders;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    [Register("DeviceSelectionViewController")]
    public class DeviceSelectionViewController : NSViewController, IDeviceSelectionConfigurationView
    {
        /// <summary>
        /// Parent window for the confirm boxes; only the (window, service) constructor sets it and
        /// the service, and the other two constructors leave both null.
        /// </summary>
        private readonly NSWindow _ownerWindow;

        private readonly ConfigurationService _configurationService;

        /// <summary>
        /// Set by ConfigureAsync; ViewWillAppear and ConfirmAsync read it without a null check, so
        /// they depend on ConfigureAsync having run.
        /// </summary>
        private DeviceSelectionViewPreferences _preferences;

        /// <summary>
        /// Becomes true on a Yes to the already-published prompt. The next service call receives
        /// it, and it is cleared right after, so one Yes covers one call.
        /// </summary>
        private bool _acknowledgeTakeoverPrompt;

        private bool _acknowledgeTakeoverOnConfirmPrompt;

        private TableSetup _tableSetup;

        private NSView _table;

        /// <summary>
        /// Stays null until a row is selected, and becomes null again if the table reports a null
        /// item.
        /// </summary>
        private string _selectedEnvironmentId;

        public DeviceSelectionViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public DeviceSelectionViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The two warning labels are always shown or hidden together.
            labelTagMergeExistingDevice.Hidden = labelTagMergeNewDevice.Hidden = !_preferences.ShowTagMergeWarning;

            // Both radio buttons get the same action selector, which lets AppKit treat them as one
            // radio group, so turning one on turns the other off.
            var action = new ObjCRuntime.Selector("rbg");
            rbPublishAsNewDevice.Action = action;
            rbPublishAsNewDevice.Activated += RbPublishAsNewDeviceOnActivated;
            rbPublishAsExistingDevice.Action = action;
            rbPublishAsExistingDevice.Activated += RbPublishAsExistingDeviceOnActivated;

            // Each environment becomes one row, and its last update time is shown in local clock
            // time with the "f" format (full date, short time) of the current culture.
            TableViewItem[] items = _preferences.Environments
                .Select(environment => new TableViewItem(environment.EnvironmentId, environment.DisplayName, environment.LastUpdateTime.ToClockLocalTime().ToString("f"))).ToArray();
            CGRect boundsTableView = deviceListContentView.Bounds;

            // A new TableSetup and table view are made on every appearance. ViewWillDisappear
            // detaches the handler and removes the view, so handlers and views do not pile up.
            _tableSetup = new TableSetup();
            _tableSetup.ItemSelected += TableSetupOnItemSelected;

            _table = _tableSetup.SetupTableView(boundsTableView, items);
            deviceListContentView.AddSubview(_table);

            // The page opens with "new device" on and the table disabled until the user switches
            // to an existing device.
            rbPublishAsNewDevice.State = NSCellStateValue.On;
            _tableSetup.SetEnabled(false);
        }

        private void RbPublishAsNewDeviceOnActivated(object sender, EventArgs e)
        {
            _tableSetup.SetEnabled(false);
        }

        private void RbPublishAsExistingDeviceOnActivated(object sender, EventArgs e)
        {
            _tableSetup.SetEnabled(true);
        }

        public override void ViewWillDisappear()
        {
            // Mirrors ViewWillAppear step for step.
            _tableSetup.ItemSelected -= TableSetupOnItemSelected;
            rbPublishAsNewDevice.Activated -= RbPublishAsNewDeviceOnActivated;
            rbPublishAsExistingDevice.Activated -= RbPublishAsExistingDeviceOnActivated;
            _table.RemoveFromSuperview();
            base.ViewWillDisappear();
        }

        private void TableSetupOnItemSelected(object sender, TableViewItem e)
        {
            _selectedEnvironmentId = e?.EnvironmentId;
        }

        public DeviceSelectionViewController(NSWindow ownerWindow, ConfigurationService configurationService)
            : base("DeviceSelectionView", NSBundle.MainBundle)
        {
            _ownerWindow = ownerWindow;
            _configurationService = configurationService;
            Initialize();
        }

        private void Initialize()
        {
        }

        public new DeviceSelectionView View => (DeviceSelectionView)base.View;

        public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            var (configurationState, configurationButtons, configurationResponseAction) = await _configurationService.ConfigureDeviceSelectionViewAsync(
                _acknowledgeTakeoverPrompt, state, cancellationToken).ConfigureAwait(false);
            _preferences = configurationState.DeviceSelectionViewPreferences;
            // Cleared as soon as it has been passed, so a later run of this page starts without an
            // acknowledgement.
            _acknowledgeTakeoverPrompt = false;

            // Any prompt ends in an exception or a recursive retry, so only a prompt-free result
            // reaches the return below.
            if (_preferences.ShowPrompt.HasValue)
            {
                string errorMessage;
                switch (_preferences.ShowPrompt.Value)
                {
                    case DeviceSelectionDialogPrompt.DeviceExists:
                        errorMessage = "Server already knows this device. Please go to server, Administration, Connected devices and delete it. Then try again.";
                        // InvokeOnMainThread blocks until the box call returns on the main thread.
                        // The page then cancels, leaving the user to fix things on the server.
                        InvokeOnMainThread(() => WindowHelper.ShowMessageBox("Select device", errorMessage));
                        break;
                    case DeviceSelectionDialogPrompt.DeviceAlreadyPublished:
                        errorMessage =
                            "This device is already published on the server.\n" +
                            "If you continue, all data from the device on the server will replace the data on this machine. Would you like to continue?";
                        // The box is shown on the main thread while this thread blocks on the
                        // event. A cancelled token makes Wait throw OperationCanceledException
                        // instead.
                        var mre = new ManualResetEventSlim(false);
                        Action<int> onResult = buttonIndex =>
                        {
                            // Index 0 is the first button passed, "Yes"; "No" or any other index
                            // leaves the flag false.
                            if (buttonIndex == 0)
                            {
                                _acknowledgeTakeoverPrompt = true;
                            }

                            mre.Set();
                        };
                        BeginInvokeOnMainThread(() => WindowHelper.ShowConfirmBox(_ownerWindow, "Select device", errorMessage, onResult, "Yes", "No"));
                        mre.Wait(cancellationToken);
                        if (!_acknowledgeTakeoverPrompt)
                        {
                            throw new TaskCanceledException(errorMessage, null, cancellationToken);
                        }
                        // Retries with the flag true. The service then sees the acknowledgement,
                        // and the flag is cleared again before the new result is checked.
                        return await ConfigureAsync(state, cancellationToken).ConfigureAwait(false);

                    default:
                        // Any prompt value other than the two handled ones fails here.
                        throw new ArgumentOutOfRangeException();
                }

                // Reached only from the DeviceExists case.
                throw new TaskCanceledException(errorMessage, null, cancellationToken);
            }

            // Skip tells the wizard to pass over this page. Otherwise it loads with the buttons
            // and response action from the service.
            return _preferences.Skip
                ? ViewConfigurationResult.Skip
                : ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction);
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Sends null when the page is skipped or "new device" is on. Otherwise it sends the
            // selected id, which is still null if no row was ever clicked.
            var environmentId = _preferences.Skip || IsPublishAsNewDeviceSelected() ? null : _selectedEnvironmentId;
            var configurationState = _configurationService.ConfirmDeviceSelectionView(state, _acknowledgeTakeoverOnConfirmPrompt, environmentId, _preferences);
            // Cleared once passed on, so the next confirmation asks again.
            _acknowledgeTakeoverOnConfirmPrompt = false;
            // The service asks for this prompt after looking at the chosen device and whether a
            // takeover was already acknowledged.
            if (configurationState.DeviceSelectionViewPreferences.ShowTakeoverPromptOnConfirm)
            {
                const string promptMessage =
                    "Your tracked data will be deleted and replaced with the data from the selected device.\n" +
                    "The selected device will no longer be able to send data to the server, so use this option only if selected device will no longer be active.";
                var mre = new ManualResetEventSlim(false);
                Action<int> onResult = buttonIndex =>
                {
                    if (buttonIndex == 0)
                    {
                        _acknowledgeTakeoverOnConfirmPrompt = true;
                    }

                    mre.Set();
                };
                BeginInvokeOnMainThread(
                    () => WindowHelper.ShowConfirmBox(_ownerWindow, "Are you sure you want to continue?", promptMessage, onResult, "Yes", "No"));
                // The same blocking pattern as in ConfigureAsync: the calling thread waits until
                // the box calls onResult.
                mre.Wait(cancellationToken);
                // Anything but "Yes" cancels the confirmation with the prompt text as the message.
                if (!_acknowledgeTakeoverOnConfirmPrompt)
                {
                    throw new TaskCanceledException(promptMessage, null, cancellationToken);
                }

                // Repeats the confirmation, now passing the acknowledgement for this one call.
                return await ConfirmAsync(state, cancellationToken).ConfigureAwait(false);
            }

            // Returned only when no takeover prompt was requested.
            return configurationState;
        }

        /// <summary>
        /// The button state is read on the main thread, because ConfirmAsync can resume on a pool
        /// thread after ConfigureAwait(false). InvokeOnMainThread blocks until the read is done, so
        /// the local variable is set before it is returned.
        /// </summary>
        private bool IsPublishAsNewDeviceSelected()
        {
            bool publishAsNewDevice = false;
            InvokeOnMainThread(() =>
            {
                publishAsNewDevice = rbPublishAsNewDevice.State == NSCellStateValue.On;
            });
            return publishAsNewDevice;
        }

        #region Outlets

        [Outlet]
        private NSView deviceListContentView { get; set; }

        [Outlet]
        private NSTextField labelTagMergeExistingDevice { get; set; }

        [Outlet]
        private NSTextField labelTagMergeNewDevice { get; set; }

        [Outlet]
        private NSButton rbPublishAsExistingDevice { get; set; }

        [Outlet]
        private NSButton rbPublishAsNewDevice { get; set; }

        #endregion
        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so a repeated call skips the ones
        /// already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (deviceListContentView != null)
            {
                deviceListContentView.Dispose();
                deviceListContentView = null;
            }

            if (rbPublishAsExistingDevice != null)
            {
                rbPublishAsExistingDevice.Dispose();
                rbPublishAsExistingDevice = null;
            }

            if (rbPublishAsNewDevice != null)
            {
                rbPublishAsNewDevice.Dispose();
                rbPublishAsNewDevice = null;
            }

            if (labelTagMergeNewDevice != null)
            {
                labelTagMergeNewDevice.Dispose();
                labelTagMergeNewDevice = null;
            }

            if (labelTagMergeExistingDevice != null)
            {
                labelTagMergeExistingDevice.Dispose();
                labelTagMergeExistingDevice = null;
            }
        }

    }
}
