/*
 * Drives the menu-bar popup. Each time it appears, it rebuilds the server panel, button visibility
 * and version label from a settings snapshot. It then subscribes to the off-the-record and
 * version-update streams, and it drops those subscriptions and the click overlay when it
 * disappears. Stream callbacks arrive on the task pool, so their handlers push UI changes through
 * the synchronization context with a blocking Send. Every menu action does its work and then calls
 * the close callback stored by Initialize, so Initialize must run before any action or lazily
 * created child view is used. The licence status feeds a small state property that hides most menu
 * items while unlicensed.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Reactive.Linq;
using System.Threading;
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.Time;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.SystemInformation;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.ScheduledTracking;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using ManicTime.Mac.StartupServices.VersionCheck;
using ManicTime.Mac.AssistiveView;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, which lets the nib
    /// and Interface Builder refer to it.
    /// </summary>
    [Register("MainMenuPopupController")]
    internal class MainMenuPopupController : NSViewController
    {
        /// <summary>
        /// Stays null until the first assignment through Status; the getter reports Unlicensed
        /// while it is null.
        /// </summary>
        private ApplicationStatus? _status;

        /// <summary>
        /// Used with Send, which blocks the calling pool thread until the delegate has run on the
        /// context's thread.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        /// <summary>
        /// Holds a URL only after RefreshVersionUpdateAvailable has seen a version newer than the
        /// running one; OnVersionButtonClick opens it.
        /// </summary>
        private string? _newVersionDownloadUrl;
        private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
        private readonly ManualOffTheRecordSchedule _manualOffTheRecordSchedule;
        private readonly TimeLimitedOffTheRecordSchedule _timeLimitedOffTheRecordSchedule;
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
        private readonly IObserver<QuitRequestedEvent> _quitRequestedEventObserver;
        /// <summary>
        /// Supplied by Initialize. Every action handler and both lazy child controllers call it
        /// with the null-forgiving operator, so it must be set first.
        /// </summary>
        private Action<NSObject>? _closePopupWindow;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly Func<SendNowViewController> _sendNowViewControllerFunc;
        private readonly Func<ConfigureServerViewController> _configureServerViewControllerFunc;
        private readonly WindowManager _windowManager;
        private readonly VersionChecker _versionChecker;
        private readonly ILR _lr;
        private readonly IObservableLicenseStatus _observableLicenseStatus;
        private readonly SuspendAwayNotificationService _suspendAwayNotificationService;

        /// <summary>
        /// This subscription and the next are created on every ViewWillAppear and disposed in
        /// ViewWillDisappear, so only one of each is live while the popup is shown.
        /// </summary>
        private IDisposable? _offTheRecordChangedSubscription;
        private IDisposable? _versionUpdateAvailabilitySubscription;
        private MouseHandlerNSViewOverlay? _mouseHandlerOverlay;
        /// <summary>
        /// Stays null until the matching lazy property first runs; read it only through
        /// ConfigureServerViewController.
        /// </summary>
        private ConfigureServerViewController _configureServerViewController = null!;
        private SendNowViewController _sendNowViewController = null!;

        private ApplicationStatus Status
        {
            // Setter rules: nothing happens when the value is unchanged, and OffTheRecord may not
            // replace Unlicensed. Any accepted change calls OnStatusChanged.
            get => _status ?? ApplicationStatus.Unlicensed;
            set
            {
                // With _status still null, a first value of Unlicensed is not equal to null, so it
                // is still stored and the menu items are updated once.
                if (value == _status)
                {
                    return;
                }
                // Example: while _status is Unlicensed, a valid licence read with the record item
                // Off asks for OffTheRecord, which is rejected here. A request for Running would
                // be accepted.
                if (value == ApplicationStatus.OffTheRecord && _status == ApplicationStatus.Unlicensed)
                {
                    return;
                }
                _status = value;
                OnStatusChanged(value);
            }
        }

        /// <summary>
        /// Creates the child controller on first use and hands it the popup's close callback. The
        /// first access happens in SetInitialState, after Initialize is expected to have run.
        /// </summary>
        private ConfigureServerViewController ConfigureServerViewController
        {
            get
            {
                if (_configureServerViewController == null)
                {
                    _configureServerViewController = _configureServerViewControllerFunc();
                    _configureServerViewController.Initialize(_closePopupWindow!);
                }
                return _configureServerViewController;
            }
        }

        /// <summary>
        /// Built lazily in the same way as ConfigureServerViewController, sharing the same close
        /// callback.
        /// </summary>
        private SendNowViewController SendNowViewController
        {
            get
            {
                if (_sendNowViewController == null)
                {
                    _sendNowViewController = _sendNowViewControllerFunc();
                    _sendNowViewController.Initialize(_closePopupWindow!);
                }
                return _sendNowViewController;
            }
        }

        /// <summary>
        /// Loads the view from the nib named MainMenuPopup in the main bundle. The constructor only
        /// stores its dependencies; no UI work happens until the view appears.
        /// </summary>
        public MainMenuPopupController(
            SynchronizationContext synchronizationContext,
            Func<SendNowViewController> sendNowViewControllerFunc,
            Func<ConfigureServerViewController> configureServerViewControllerFunc,
            WindowManager windowManager,
            ConfigurationWizardWindowController configurationWizardWindowController,
            ManualOffTheRecordSchedule manualOffTheRecordSchedule,
            TimeLimitedOffTheRecordSchedule timeLimitedOffTheRecordSchedule,
            OffTheRecordStateUpdater offTheRecordStateUpdater,
            IObserver<QuitRequestedEvent> quitRequestedEventObserver,
            GlobalAppSettings globalAppSettings,
            VersionChecker versionChecker,
            ILR lr,
            IObservableLicenseStatus observableLicenseStatus,
            SuspendAwayNotificationService suspendAwayNotificationService)
            : base("MainMenuPopup", NSBundle.MainBundle)
        {
            _synchronizationContext = synchronizationContext;
            _windowManager = windowManager;
            _configurationWizardWindowController = configurationWizardWindowController;
            _manualOffTheRecordSchedule = manualOffTheRecordSchedule;
            _timeLimitedOffTheRecordSchedule = timeLimitedOffTheRecordSchedule;
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
            _quitRequestedEventObserver = quitRequestedEventObserver;
            _globalAppSettings = globalAppSettings;
            _versionChecker = versionChecker;
            _lr = lr;
            _observableLicenseStatus = observableLicenseStatus;
            _suspendAwayNotificationService = suspendAwayNotificationService;
            _sendNowViewControllerFunc = sendNowViewControllerFunc;
            _configureServerViewControllerFunc = configureServerViewControllerFunc;
        }

        /// <summary>
        /// Must be called before the popup is shown, because the lazy child controllers and every
        /// action handler invoke this callback.
        /// </summary>
        public void Initialize(Action<NSObject> closePopupWindow)
        {
            _closePopupWindow = closePopupWindow;
        }

        /// <summary>
        /// Re-evaluates the away-notification item on every appearance from a fresh settings
        /// snapshot, so a day boundary or a settings change since the last opening is reflected.
        /// </summary>
        public override void ViewDidAppear()
        {
            RefreshAwayNotificationsVisibility(_globalAppSettings.GetSnapshot());

            base.ViewDidAppear();
        }

        public override void ViewWillAppear()
        {
            // Runs before the overlay and the subscriptions, so outlets hold their snapshot-based
            // state before any stream callback changes them.
            SetInitialState();
            // The overlay sits over the off-the-record popup button and routes its mouse events to
            // HandleBtnPopUpOffTheRecordClick instead of the button's default behaviour.
            _mouseHandlerOverlay = new MouseHandlerNSViewOverlay(btnPopUpOffTheRecord, HandleBtnPopUpOffTheRecordClick);
            View.AddSubview(_mouseHandlerOverlay);

            // ObserveOn moves delivery to the task pool, which is why OnOffTheRecordChanged
            // marshals back through the synchronization context.
            _offTheRecordChangedSubscription = _offTheRecordStateUpdater.Observe().ObserveOn(Schedulers.TaskPool).SafeSubscribe(OnOffTheRecordChanged);
            // Only the VersionDetails part of each availability update reaches
            // RefreshVersionUpdateAvailable.
            _versionUpdateAvailabilitySubscription = _versionChecker.ObserveVersionUpdateAvailability().Select(u => u.VersionDetails).ObserveOn(Schedulers.TaskPool).SafeSubscribe(RefreshVersionUpdateAvailable);
            // Licence status is read once per appearance from its current value, not subscribed
            // to. It also depends on the record item's state at this moment.
            UpdateLicenseState(_observableLicenseStatus.LicenseStatus);

            base.ViewWillAppear();
        }

        /// <summary>
        /// Returns true when the click was handled. A menu item in the On state means tracking is
        /// on the record, matching the titles set in OnOffTheRecordChanged.
        /// </summary>
        private bool HandleBtnPopUpOffTheRecordClick(NSEvent theEvent)
        {
            var isOnTheRecord = menuItemOffTheRecordState.State == NSCellStateValue.On;

            // When off the record, a click goes straight back on the record and closes the popup
            // without showing the duration menu.
            if (!isOnTheRecord)
            {
                _manualOffTheRecordSchedule.SetOffTheRecord(false);
                _closePopupWindow!(menuItemOffTheRecordState);
                return true;                
            }

            var menu = btnPopUpOffTheRecord.Menu;
            if (menu == null)
            {
                // Without an attached menu there is nothing to show, so the click is reported as
                // unhandled.
                return false;
            }

            // The anchor point is the button's left edge at a y equal to its height, given in the
            // button's own coordinate space.
            var mouseLocation = new CGPoint(0, btnPopUpOffTheRecord.Bounds.Height);
            menu.PopUpMenu(null, mouseLocation, btnPopUpOffTheRecord);

            return true;

        }

        public override void ViewWillDisappear()
        {
            // Disposing stops stream callbacks from touching outlets while the popup is hidden.
            // Because ViewWillAppear subscribes again, skipping this would stack duplicate
            // handlers.
            _offTheRecordChangedSubscription?.Dispose();
            _versionUpdateAvailabilitySubscription?.Dispose();
            // The overlay is added again when the view appears again.
            _mouseHandlerOverlay?.RemoveFromSuperview();

            base.ViewWillDisappear();
        }

        /// <summary>
        /// Hides the base View with the concrete nib view type; the cast assumes the nib's root
        /// view is a MainMenuPopup.
        /// </summary>
        public new MainMenuPopup View => (MainMenuPopup)base.View;

        #region Event handlers

        /// <summary>
        /// Each handler in this region performs its action and then closes the popup through the
        /// callback from Initialize.
        /// </summary>
        [Action("OnPreferences:")]
        void OnPreferences(NSObject sender)
        {
            _windowManager.Show<PreferencesViewController>(sender);
            _closePopupWindow!(sender);
        }

        [Action("OnOpenDataFolder:")]
        void OnOpenDataFolder(NSObject sender)
        {
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
            // The second argument marks the path as a directory, so the workspace opens the data
            // folder itself.
            NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.CreateFileUrl(globalAppSettingsSnapshot.DataDir(), true, null));
            _closePopupWindow!(sender);
        }

        [Action("OnConfigureServer:")]
        void OnConfigureServer(NSObject sender)
        {
            // Opens the wizard for choosing local or server setup, always passing a valid licence
            // status regardless of the current one.
            _configurationWizardWindowController.ShowWindow(ConfigurationMode.SetupLocalOrServer, ConfigurationOpenReason.Default, LicenseStatus.Valid, sender);
            _closePopupWindow!(sender);
        }   

        [Action("OnExportDataToFile:")]
        void OnExportDataToFile(NSObject sender)
        {
            _windowManager.Show<ExportDataViewController>(sender);
            _closePopupWindow!(sender);
        }

        [Action("OnOffTheRecord:")]
        void OnOffTheRecord(NSObject sender)
        {
            // Turns manual off-the-record on with no time limit. HandleBtnPopUpOffTheRecordClick
            // uses the same schedule to turn it off.
            _manualOffTheRecordSchedule.SetOffTheRecord(true);
            _closePopupWindow!(sender);
        }

        [Action("OnOffTheRecordForFifteenMinutes:")]
        void OnOffTheRecordForFifteenMinutes(NSObject sender)
        {
            // This handler and the next two differ only in the duration value handed to the
            // time-limited schedule.
            _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.FifteenMinutes);
            _closePopupWindow!(sender);
        }

        [Action("OnOffTheRecordForOneHour:")]
        void OnOffTheRecordForOneHour(NSObject sender)
        {
            _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.OneHour);
            _closePopupWindow!(sender);
        }

        [Action("OnOffTheRecordUntilTomorrow:")]
        void OnOffTheRecordUntilTomorrow(NSObject sender)
        {
            _timeLimitedOffTheRecordSchedule.ScheduleForDuration(OffTheRecordForDurationEnum.UntilTomorrow);
            _closePopupWindow!(sender);
        }

        [Action("OnAbout:")]
        void OnAbout(NSObject sender)
        {
            _windowManager.Show<AboutViewController>(sender);
            _closePopupWindow!(sender);
        }

        [Action("OnQuit:")]
        void OnQuit(NSObject sender)
        {
            // The popup is closed before the quit event is published to the observer.
            _closePopupWindow!(sender);
            _quitRequestedEventObserver.OnNext(new QuitRequestedEvent());
        }

        [Action("OnVersionButtonClick:")]
        void OnVersionButtonClick(NSObject sender)
            {
            // The URL is set only when a newer version was found; otherwise this click just closes
            // the popup.
            if (!string.IsNullOrEmpty(_newVersionDownloadUrl))
                {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(_newVersionDownloadUrl));
                }
            _closePopupWindow!(sender);
            }

        [Action("OnChangeLicense:")]
        void OnChangeLicense(NSObject sender)
        {
            // Same wizard as OnConfigureServer, but opened in the mode for setting up locally
            // against an existing server.
            _configurationWizardWindowController.ShowWindow(ConfigurationMode.SetupLocalForExistingServer, ConfigurationOpenReason.Default, LicenseStatus.Valid, sender);
            _closePopupWindow!(sender);
        }

        [Action("OnAssistiveNotEnabledWarningClick:")]
        void OnAssistiveNotEnabledWarningClick(NSObject sender)
        {
            _windowManager.Show<AssistiveViewController>(sender);
            _closePopupWindow!(sender);
        }

        [Action("OnEnableAwayNotifications:")]
        void OnEnableAwayNotifications(NSObject sender)
        {
            // Waits synchronously for the resume to finish, with no cancellation, before closing
            // the popup.
            _suspendAwayNotificationService.ResumeAwayNotificationAsync(CancellationToken.None).Wait();
            _closePopupWindow!(sender);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Values are listed in declaration order, so Unlicensed is also the enum's default value.
        /// </summary>
        private enum ApplicationStatus
        {
            /// <summary>
            /// Time tracking is unlicensed.
            /// </summary>
            Unlicensed,

            /// <summary>
            /// Time tracking is licensed and running normally.
            /// </summary>
            Running,

            /// <summary>
            /// Time tracking is off the record.
            /// </summary>
            OffTheRecord
        }

        private void SetInitialState()
        {
            // The panel holds a single child. Removing the previous one prevents a second view
            // from stacking on top when the popup reappears.
            if (ServerStatusView.Subviews.Length > 0)
            {
                ServerStatusView.Subviews[0].RemoveFromSuperview();
            }
            var globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();
            var server = globalAppSettingsSnapshot.GetServer();

            if (server != null)
            {
                ServerStatusView.AddSubview(SendNowViewController.View);
                // The title depends on the credentials' runtime type: cloud credentials give
                // "Cloud settings", and any other credentials give "Server settings".
                menuConfigureServer.Title = server.Credentials is Client.Licensing.Cloud.CloudCommunication.CloudCredentials ? "Cloud settings" : "Server settings";
            }
            else
            {
                ServerStatusView.AddSubview(ConfigureServerViewController.View);
                menuConfigureServer.Title = "Configure server";
            }

            btnPreferences.Hidden = !globalAppSettingsSnapshot.GetGeneralAllowEditSettings();
            // The accessibility warning stays hidden if the user opted out by this setting key or
            // if the process is already trusted for accessibility.
            btnAssistiveNotEnabledWarning.Hidden = globalAppSettingsSnapshot.Get<bool>("tracking.dontShowAccessibilityView") || NativeFunctions.IsProcessTrustedWithOptions();

            // The button's enabled state changes only when the observable has a current value;
            // otherwise it keeps its previous state.
            if (_offTheRecordStateUpdater.ObserveManualOffTheRecordEnabled().TryGetValue(out var manualOffTheRecordEnabled))
            {
                btnPopUpOffTheRecord.Enabled = manualOffTheRecordEnabled.Enabled;
            }

            // Draws the version label from the checker's last known details, so it is correct
            // before the subscription delivers anything.
            RefreshVersionUpdateAvailable(_versionChecker.NewVersionDetails);
        }

        private void RefreshAwayNotificationsVisibility(IGlobalAppSettingsSnapshot globalAppSettingsSnapshot)
        {
            // The local date is shifted by the configured day start; for example, with a late day
            // start, shortly after midnight may still count as the previous day.
            var today = ObservableClock.Now.ToLocalDateOnly(globalAppSettingsSnapshot.GetDayStartShift());
            // The indicator shows only when coming-from-away notifications are enabled and are
            // also suspended for that date.
            var shouldShowSuspendIndicator = globalAppSettingsSnapshot.GetPrivacyAndNotificationsComingFromAwayNotification() && globalAppSettingsSnapshot.ShouldSuspendAwayNotificationForDate(today);
            _synchronizationContext.Send(_ => { btnEnableAwayNotifications.Hidden = !shouldShowSuspendIndicator; }, null);
        }

        /// <summary>
        /// Runs on a pool thread. A menu item state of Off marks off the record, and
        /// UpdateLicenseState reads that state to choose OffTheRecord.
        /// </summary>
        private void OnOffTheRecordChanged(ScheduledOffTheRecordStateChanged e)
        {
            _synchronizationContext.Send(_ =>
            {
                if (e.IsOffTheRecord)
                {
                    menuItemOffTheRecordState.State = NSCellStateValue.Off;
                    menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OffStateImage;
                    menuItemOffTheRecordState.Title = "Go on the record";
                }
                else
                {
                    menuItemOffTheRecordState.State = NSCellStateValue.On;
                    menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OnStateImage;
                    menuItemOffTheRecordState.Title = "Go off the record";
                }
            }, null);
        }

        /// <summary>
        /// Always rebuilds a centred title from the running version. Example: with 4.1.0 running
        /// and an update reporting "4.2.0", the text is underlined and red, and the URL is stored;
        /// an equal, older or unparsable version leaves plain text.
        /// </summary>
        private void RefreshVersionUpdateAvailable(VersionDetails? versionUpdate)
        {
            _synchronizationContext.Send(_ =>
            {
                var version = SystemInfo.Current.ApplicationVersion;
                var title = new NSMutableAttributedString(version.ToString());
                var paragraphStyle = new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Center };
                title.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange(0, title.Length));
                btnVersionInfo.Alignment = NSTextAlignment.Center;

                // Version.TryParse fails on a null string, so a missing update leaves the label
                // plain.
                if (Version.TryParse(versionUpdate?.Version, out var newVersion) && newVersion > version)
                {
                    _newVersionDownloadUrl = versionUpdate!.MustNotBeNull().DownloadUrl;
                    title.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32(1), new NSRange(0, title.Length));
                    title.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Red, new NSRange(0, title.Length));
                }
                btnVersionInfo.AttributedTitle = title;
                
            }, null);
        }

        private void UpdateLicenseState(LicenseStatus licenseStatus)
        {
            // Invalid licences always request Unlicensed. Valid ones pick a state from the record
            // menu item and may still be rejected by the Status setter.
            if (!licenseStatus.IsValid())
            {
                SetApplicationStatus(ApplicationStatus.Unlicensed);
            }
            else
            {
                SetApplicationStatus(menuItemOffTheRecordState.State == NSCellStateValue.Off ? ApplicationStatus.OffTheRecord : ApplicationStatus.Running);
            }
        }

        private void SetApplicationStatus(ApplicationStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Running and OffTheRecord produce the same visibility here; only the unlicensed case
        /// hides items.
        /// </summary>
        private void OnStatusChanged(ApplicationStatus newStatus)
        {
            _synchronizationContext.Send(_ =>
            {
                var isUnlicensed = newStatus == ApplicationStatus.Unlicensed;

                menuPreferences.Hidden = isUnlicensed;
                menuConfigureServer.Hidden = isUnlicensed;
                menuExport.Hidden = isUnlicensed;
                menuOpenDataFolder.Hidden = isUnlicensed;
                // The chained assignment hides both Change licence and About together with the
                // other licence-bound items.
                menuChangeLicense.Hidden = menuAbout.Hidden = isUnlicensed;
            }, null);
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Outlets are connected from the nib when the view loads; the null! initialiser only
        /// silences the nullable warning until then.
        /// </summary>
        [Outlet]
        private NSButton btnAssistiveNotEnabledWarning { get; set; } = null!;

        [Outlet]
        private NSMenuItem btnEnableAwayNotifications { get; set; } = null!;

        [Outlet]
        private NSPopUpButton btnPopUpOffTheRecord { get; set; } = null!;

        [Outlet]
        private NSMenuItem btnPreferences { get; set; } = null!;

        [Outlet]
        private NSButton btnVersionInfo { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuAbout { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuChangeLicense { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuConfigureServer { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuExport { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuItemOffTheRecordState { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuOpenDataFolder { get; set; } = null!;

        [Outlet]
        private NSMenuItem menuPreferences { get; set; } = null!;

        [Outlet]
        private NSView ServerStatusView { get; set; } = null!;

        /// <summary>
        /// Disposes each connected outlet and resets it, skipping any that were never connected.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnAssistiveNotEnabledWarning != null)
            {
                btnAssistiveNotEnabledWarning.Dispose();
                btnAssistiveNotEnabledWarning = null!;
            }
            if (btnEnableAwayNotifications != null)
            {
                btnEnableAwayNotifications.Dispose();
                btnEnableAwayNotifications = null!;
            }
            if (btnPopUpOffTheRecord != null)
            {
                btnPopUpOffTheRecord.Dispose();
                btnPopUpOffTheRecord = null!;
            }
            if (btnPreferences != null)
            {
                btnPreferences.Dispose();
                btnPreferences = null!;
            }
            if (btnVersionInfo != null)
            {
                btnVersionInfo.Dispose();
                btnVersionInfo = null!;
            }
            if (menuAbout != null)
            {
                menuAbout.Dispose();
                menuAbout = null!;
            }
            if (menuChangeLicense != null)
            {
                menuChangeLicense.Dispose();
                menuChangeLicense = null!;
            }
            if (menuConfigureServer != null)
            {
                menuConfigureServer.Dispose();
                menuConfigureServer = null!;
            }
            if (menuExport != null)
            {
                menuExport.Dispose();
                menuExport = null!;
            }
            if (menuItemOffTheRecordState != null)
            {
                menuItemOffTheRecordState.Dispose();
                menuItemOffTheRecordState = null!;
            }
            if (menuOpenDataFolder != null)
            {
                menuOpenDataFolder.Dispose();
                menuOpenDataFolder = null!;
            }
            if (menuPreferences != null)
            {
                menuPreferences.Dispose();
                menuPreferences = null!;
            }
            if (ServerStatusView != null)
            {
                ServerStatusView.Dispose();
                ServerStatusView = null!;
            }
        }

        #endregion
    }
}
