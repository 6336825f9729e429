/*
 * At launch this builds the Autofac container and starts the application controller without
 * waiting for it. It then adds a status bar button that toggles a popover, and opens the
 * configuration wizard in first-run mode when the licence status is not valid. Container is set
 * only in DidFinishLaunching, so everything resolved from it, the popover included, depends on
 * launch having run first. Quit requests pushed into the registered subject reach ExitAsync, and
 * the terminate action given to the controller ends the AppKit application.
 */
using System.Reactive.Subjects;
using AppKit;
using Autofac;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using ManicTime.Client.Tracker.Synchronization;
using ManicTime.Client.VersionService;
using ManicTime.Mac.AppSettings;
using ManicTime.Mac.AssistiveView;
using ManicTime.Mac.ConfigurationWizard;
using ManicTime.Mac.SendErrorView;
using ManicTime.Mac.StartupServices.VersionCheck;
using ObjCRuntime;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Mac;

/// <summary>
/// The start (MainMenu.xib holds it): settings, the container, the startup services, the status item whose action
/// toggles the popup, and the configuration wizard while no licence is valid.
/// </summary>
[Register("AppDelegate")]
public class AppDelegate : NSApplicationDelegate
{
    /// <summary>
    /// Assigned once in DidFinishLaunching; null until then.
    /// </summary>
    internal IContainer Container { get; private set; } = null!;
    private NSStatusItem _statusItem = null!;
    /// <summary>
    /// Created on the first opening and kept, so later openings reuse the same popover and popup
    /// controller.
    /// </summary>
    private NSPopover? _popover;

    public override void DidFinishLaunching(NSNotification notification)
    {
        Container = BuildContainer(() => NSApplication.SharedApplication.Terminate(this));
        // Forget lets startup run on while launch continues; a fault is written to the application
        // log.
        Container.Resolve<ApplicationController>().StartAsync(CancellationToken.None).Forget();
        _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(-1);
        _statusItem.Button.Title = "Tracker";
        // The selector names the Export below, and Target makes the click reach this delegate.
        _statusItem.Button.Action = new Selector("togglePopover:");
        _statusItem.Button.Target = this;
        var status = Container.Resolve<IObservableLicenseStatus>().LicenseStatus;
        if (!status.IsValid())
            Container.Resolve<ConfigurationWizardWindowController>().ShowWindow(ConfigurationMode.FirstRun, ConfigurationOpenReason.Default, status, this);
    }

    [Export("togglePopover:")]
    public void TogglePopover(NSObject sender)
    {
        // A click while the popover is shown closes it. The first click, with no popover yet,
        // falls through and creates one.
        if (_popover?.Shown == true)
        {
            _popover.Close();
            return;
        }
        // The deployment file is read again at each opening; it publishes only when it changed.
        Container.Resolve<ReadOnlyFileSettingsSource>().Refresh();
        if (_popover == null)
        {
            var controller = Container.Resolve<MainMenuPopupController>();
            // The close callback reads the field, which the next line assigns.
            controller.Initialize(_ => _popover!.Close());
            _popover = new NSPopover { ContentViewController = controller };
        }
        _popover.Show(_statusItem.Button.Bounds, _statusItem.Button, NSRectEdge.MinYEdge);
    }

    /// <summary>
    /// Settings: defaults, the user's file, the read-only deployment file, then the runtime settings; later ones win.
    /// </summary>
    internal static IContainer BuildContainer(Action terminate)
    {
        var settings = new GlobalAppSettings();
        settings.SetMacClientDefaults();
        // DataDir throws when paths.dataDir is empty or missing, so the defaults must be set
        // before this call.
        var dataDir = settings.GetSnapshot().DataDir();
        var deployment = new ReadOnlyFileSettingsSource(Path.Combine(dataDir, "DeploymentSettings.json"));
        var runtime = new RuntimeSettingsSource(new DynamicSettings());
        // The order of adding fixes precedence: the runtime settings are added last, so they win
        // over the deployment file.
        settings.AddSource(deployment);
        settings.AddSource(runtime);
        // From here on, errors are appended to error.log in the Logs folder of the data folder.
        ApplicationLog.LogDirectory = Path.Combine(dataDir, "Logs");

        var builder = new ContainerBuilder();
        builder.RegisterModule<VersionCheckModule>();
        // The same objects the settings use are registered, so TogglePopover refreshes the
        // deployment source that GlobalAppSettings reads.
        builder.RegisterInstance(settings);
        builder.RegisterInstance(deployment);
        builder.RegisterInstance(runtime);
        // AppKit's, on the main thread where the application starts.
        builder.RegisterInstance(SynchronizationContext.Current ?? new SynchronizationContext());
        // Gets every registered IStartupService. One instance serves both its own type and the
        // interface, so launch and the quit handler reach the same controller.
        builder.Register(c => new ApplicationController(c.Resolve<IEnumerable<IStartupService>>(), terminate))
            .AsSelf().As<IApplicationController>().SingleInstance();
        // One subject, resolved as itself for subscribing and as IObserver for publishing quit
        // requests.
        builder.RegisterInstance(new Subject<QuitRequestedEvent>()).AsSelf().As<IObserver<QuitRequestedEvent>>();
        builder.Register(c =>
        {
            // Created once, on first resolve; every licence status the Observe stream emits
            // becomes a LicenseChangedEvent.
            var changed = new Subject<LicenseChangedEvent>();
            c.Resolve<IObservableLicenseStatus>().Observe().Subscribe(_ => changed.OnNext(new LicenseChangedEvent()));
            return changed;
        }).As<IObservable<LicenseChangedEvent>>().SingleInstance();
        // A null folder puts reports beside Logs: with data folder D, error reports go to
        // D/ErrorReports.
        builder.Register(_ => new ErrorReportService(null));
        builder.RegisterTypes(typeof(LicenseStore), typeof(ManualOffTheRecordSchedule), typeof(TimeLimitedOffTheRecordSchedule),
                typeof(OffTheRecordStateUpdater), typeof(SuspendAwayNotificationService), typeof(ServerStatusCache),
                typeof(ServerCompleteSynchronizationService), typeof(ErrorCodeResourceCache), typeof(ErrorService), typeof(ConfigurationService),
                typeof(ConfigurationWizardController), typeof(CloudLicenseService), typeof(CloudClient), typeof(TestServerConnection),
                typeof(VersionServiceClient), typeof(WindowManager), typeof(ConfigurationWizardWindowController))
            .AsSelf().AsImplementedInterfaces().SingleInstance();
        // AppKit owns the controllers' lifetime.
        builder.RegisterTypes(typeof(MainMenuPopupController), typeof(SendNowViewController), typeof(ConfigureServerViewController),
                typeof(AboutViewController), typeof(AssistiveViewController), typeof(PreferencesViewController), typeof(ExportDataViewController),
                typeof(SendErrorViewController), typeof(NiceErrorViewController), typeof(ConfigurationWizardShellViewController))
            .AsSelf().InstancePerDependency().ExternallyOwned();
        var container = builder.Build();
        // Each quit request starts ExitAsync without waiting for it; a fault is logged.
        container.Resolve<Subject<QuitRequestedEvent>>().Subscribe(_ => container.Resolve<IApplicationController>().ExitAsync().Forget());
        return container;
    }
}
