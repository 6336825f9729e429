/*
 * Shows an About window with the app's file version and the current license details, and keeps the
 * license part current while the window is open. The four-argument constructor loads the
 * "AboutView" nib and subscribes to license-change notifications. Each notification is posted to
 * the supplied synchronization context, where RefreshLicense re-reads the license from `_lr` and
 * rewrites the outlet labels. AwakeFromNib fills in the first values and hooks window close to
 * tear everything down. The Change License action opens the configuration wizard in license-edit
 * mode.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac {
    [Register("AboutViewController")]
    class AboutViewController : NSWindowController {
        /// <summary>
        /// Context the label updates are posted to, so refreshes triggered by the observable never
        /// touch AppKit controls directly from the subscriber callback.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        private readonly ILR _lr;
        private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
        /// <summary>
        /// Kept so the subscription can be disposed when the window closes; otherwise the
        /// observable would keep calling into a disposed controller.
        /// </summary>
        private IDisposable _licenseChangedEventSubscription;

        /// <summary>
        /// Runtime-used constructors (native handle, nib decoding) leave the injected fields unset;
        /// only the four-argument constructor sets them.
        /// </summary>
        public AboutViewController(IntPtr handle) : base(handle) {
        }

        [Export("initWithCoder:")]
        public AboutViewController(NSCoder coder) : base(coder) {
        }

        /// <summary>
        /// Subscribes immediately, so changes before the window is shown still queue a refresh.
        /// </summary>
        public AboutViewController(SynchronizationContext requiredSynchronizationContext, ILR lr, ConfigurationWizardWindowController configurationWizardWindowController, IObservable<LicenseChangedEvent> licenseChangedEvent) : base("AboutView") {
            _synchronizationContext = requiredSynchronizationContext;
            _lr = lr;
            _configurationWizardWindowController = configurationWizardWindowController;
            _licenseChangedEventSubscription = licenseChangedEvent.Subscribe(OnLicenseChangedEvent);
        }

        public void OnLicenseChangedEvent(LicenseChangedEvent evt) {
            // Post queues RefreshLicense asynchronously and returns at once; the event payload is
            // ignored.
            _synchronizationContext.Post(_ => RefreshLicense(), null);
        }

        [Action("OnChangeLicense:")]
        void OnChangeLicense(NSObject sender) {
            _configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.EditLicense, ConfigurationState.ConfigurationOpenReason.Unknown, LicenseStatus.Unknown, sender);
        }

        /// <summary>
        /// Outlets are connected only once the nib has loaded, so the first refresh and version
        /// text must happen here rather than in the constructor.
        /// </summary>
        public override void AwakeFromNib() {
            base.AwakeFromNib();
            RefreshLicense();
            VersionInfo.StringValue = GetAssemblyVersion();

            // Teardown order: unsubscribe, hide, dispose the window, then dispose this controller.
            Window.WillClose += (_, _) => {
                _licenseChangedEventSubscription.Dispose();
                Window.OrderOut(this);
                Window.Dispose();
                this.Dispose();
            };
        }

        /// <summary>
        /// Casts the base window to AboutView; the cast throws if the nib's window is of another
        /// class.
        /// </summary>
        public new AboutView Window => (AboutView)base.Window;

        string GetAssemblyVersion() {
            // Reads the file version of the executing assembly's file on disk, not the assembly
            // version attribute.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// A null license makes `license?.LicenseType` null, which lands in default. Every branch
        /// sets visibility for both rows, since repeated refreshes would otherwise leave a previous
        /// layout showing. Example: Trial with TrialDaysLeft 5 shows "5 days left".
        /// </summary>
        void RefreshLicense() {
            var license = _lr.Get();
            switch (license?.LicenseType) {
                case LicenseType.Trial:
                    LicenseName.StringValue = "Trial"; 
                    lblLicense1_1.Hidden = License1_2.Hidden = false;
                    lblLicense1_1.StringValue = "Upgrade expiration date";
                    License1_2.StringValue = license.TrialDaysLeft + " days left";
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
                case LicenseType.Subscription:
                   LicenseName.StringValue = "Cloud subscription"; 
                   lblLicense1_1.Hidden = License1_2.Hidden = false;
                   lblLicense1_1.StringValue = "Username";
                   // The username shown is the Email decoded from the license data by
                   // CloudLicenseWebTokenReader.
                   License1_2.StringValue = CloudLicenseWebTokenReader.Read(license.LicenseData).Email;
                   lblLicense2_1.Hidden = License2_2.Hidden = false;
                   lblLicense2_1.StringValue = "Subscription renews on";
                   // Format gives day without leading zero, full month name and four-digit year; a
                   // missing date yields null.
                   License2_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
                   break;
                case LicenseType.Offline:
                    LicenseName.StringValue = license.Name;
                    lblLicense1_1.Hidden = License1_2.Hidden = false;
                    lblLicense1_1.StringValue = "Upgrade expiration date";
                    License1_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
                default:
                    LicenseName.StringValue = "No license";
                    lblLicense1_1.Hidden = License1_2.Hidden = true;
                    lblLicense2_1.Hidden = License2_2.Hidden = true;
                    break;
            }
        }

        [Outlet]
        NSTextField lblLicense1_1 { get; set; }

        [Outlet]
        NSTextField lblLicense2_1 { get; set; }

        [Outlet]
        NSTextField License1_2 { get; set; }

        [Outlet]
        NSTextField License2_2 { get; set; }

        [Outlet]
        NSTextField LicenseName { get; set; }

        [Outlet]
        NSTextField VersionInfo { get; set; }

        /// <summary>
        /// Disposes each connected outlet and nulls it; the null checks make a second call do
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (lblLicense1_1 != null) {
                lblLicense1_1.Dispose();
                lblLicense1_1 = null;
            }

            if (License1_2 != null) {
                License1_2.Dispose();
                License1_2 = null;
            }

            if (lblLicense2_1 != null) {
                lblLicense2_1.Dispose();
                lblLicense2_1 = null;
            }

            if (License2_2 != null) {
                License2_2.Dispose();
                License2_2 = null;
            }

            if (LicenseName != null) {
                LicenseName.Dispose();
                LicenseName = null;
            }

            if (VersionInfo != null) {
                VersionInfo.Dispose();
                VersionInfo = null;
            }
        }
    }
}
