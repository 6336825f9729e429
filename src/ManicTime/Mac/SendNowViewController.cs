/*
 * Shows a popup with the data-sync and tag-sync status and lets the user start a sync, open a sync
 * error, or sync and then open the server in the browser. The constructor that takes services
 * loads the SendNowView nib, and ViewWillAppear fills the labels from the server status cache each
 * time the popup appears. The error handlers read the cache again at click time and do not use the
 * labels' state. Initialize must run before any click, because every action handler ends by
 * calling the close delegate it stores.
 */
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.Synchronization;
using ManicTime.Client.Web.Localization;
using Foundation;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac;

/// <summary>
/// Registers the class with the Objective-C runtime under this name so the nib can create it.
/// </summary>
[Register("SendNowViewController")]
public class SendNowViewController : NSViewController
{
    /// <summary>
    /// Set only by Initialize; until then a click calls a null delegate and throws.
    /// </summary>
    private Action<NSObject> _closePopupWindow;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly ErrorService _errorService;
    private readonly IServerCompleteSynchronizationService _serverCompleteSynchronizationService;
    private readonly ServerStatusCache _serverStatusCache;

    /// <summary>
    /// Only the four-argument constructor sets the services that ViewWillAppear and the actions
    /// use.
    /// </summary>
    public SendNowViewController(nint handle) : base(handle) { }

    [Export("initWithCoder:")]
    public SendNowViewController(NSCoder coder) : base(coder) { }

    public SendNowViewController(
        ServerStatusCache serverStatusCache,
        GlobalAppSettings globalAppSettings,
        ErrorService errorService,
        IServerCompleteSynchronizationService serverCompleteSynchronizationService) :
        base("SendNowView", NSBundle.MainBundle)
    {
        _globalAppSettings = globalAppSettings;
        _errorService = errorService;
        _serverCompleteSynchronizationService = serverCompleteSynchronizationService;
        _serverStatusCache = serverStatusCache;
    }

    public void Initialize(Action<NSObject> closePopupWindow) => _closePopupWindow = closePopupWindow;

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        // The status is read again on each appearance, so a reopened popup shows the cache's
        // current state.
        var viewItem = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance);

        SetStatusLabel(lblSentAt, btnSendDataError, viewItem.DataSync.InProgress, viewItem.DataSync.SentAgoText, viewItem.DataSync.Error);
        SetStatusLabel(lblTagsSyncedAt, btnTagSyncError, viewItem.TagSync.InProgress, viewItem.TagSync.SentAgoText, viewItem.TagSync.Error);

        // Send now is disabled whenever the view item reports a sync in progress.
        SendNowButton.Enabled = !viewItem.IsSynchronizing();
    }

    /// <summary>
    /// In progress wins over an error: with inProgress true and an error set, the label shows
    /// "Syncing..." and the error button stays hidden. Only when no sync runs does an error show
    /// red text and the button.
    /// </summary>
    private void SetStatusLabel(NSTextField textField, NSButton errorButton, bool inProgress, string text, Exception error)
    {
        if (inProgress)
        {
            textField.TextColor = NSColor.ControlText;
            errorButton.Hidden = true;
            textField.StringValue = "Syncing...";
        }
        else if (error != null)
        {
            textField.TextColor = NSColor.Red;
            textField.StringValue = "Error syncing";
            errorButton.Hidden = false;
        }
        else
        {
            textField.TextColor = NSColor.ControlText;
            errorButton.Hidden = true;
            textField.StringValue = text;
        }
    }

    /// <summary>
    /// Throws InvalidCastException if the nib's root view is not a SendNowView.
    /// </summary>
    public new SendNowView View => (SendNowView)base.View;

    /// <summary>
    /// Backing fields for the outlets, filled when the nib loads.
    /// </summary>
    private NSButton _btnSendDataError;
    private NSButton _btnTagSyncError;
    private NSTextField _lblSentAt;
    private NSTextField _lblTagsSyncedAt;
    private NSButton _sendNowButton;

    [Outlet]
    private NSButton btnSendDataError { get => _btnSendDataError; set => _btnSendDataError = value; }

    [Outlet]
    private NSButton btnTagSyncError { get => _btnTagSyncError; set => _btnTagSyncError = value; }

    [Outlet]
    private NSTextField lblSentAt { get => _lblSentAt; set => _lblSentAt = value; }

    [Outlet]
    private NSTextField lblTagsSyncedAt { get => _lblTagsSyncedAt; set => _lblTagsSyncedAt = value; }

    [Outlet]
    private NSButton SendNowButton { get => _sendNowButton; set => _sendNowButton = value; }

    [Action("OnGoToServer:")]
    private void OnGoToServer(NSObject sender)
    {
        var settings = _globalAppSettings.GetSnapshot();
        var publishServer = settings.GetServer();
        if (publishServer != null)
        {
            // Runs on the thread pool, so the popup closes at once. The URL opens only after the
            // sync finishes; if the sync faults, Wait throws inside the task and no URL opens.
            Task.Run(() =>
            {
                _serverCompleteSynchronizationService.SynchronizeServerAsync(publishServer.Id, CancellationToken.None).Wait();
                // Building a Uri first means a malformed server URL throws UriFormatException
                // inside the task.
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(new Uri(publishServer.Url).ToString()));
            });
        }

        // The popup closes even when no server is configured.
        _closePopupWindow(sender);
    }

    [Action("OnSendDataError:")]
    private void OnSendDataError(NSObject sender)
    {
        // Reading the cache at click time means the current error is shown; if it has cleared
        // since, nothing is shown but the popup still closes.
        var viewItem = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance);
        var error = viewItem.DataSync.Error;
        if (error != null)
            _errorService.ShowError(error);

        _closePopupWindow(sender);
    }

    [Action("OnSendNowClick:")]
    private void OnSendNowClick(NSObject sender)
    {
        // The sync is not awaited, so the popup closes without waiting for it. With no server
        // configured nothing syncs, as in OnGoToServer.
        var publishServer = _globalAppSettings.GetSnapshot().GetServer();
        if (publishServer != null)
            _serverCompleteSynchronizationService.SynchronizeServerAsync(publishServer.Id, CancellationToken.None).Forget();

        _closePopupWindow(sender);
    }

    [Action("OnTagSyncError:")]
    private void OnTagSyncError(NSObject sender)
    {
        var viewItem = _serverStatusCache.GetServerStatusViewItem(HardcodedWebClientTranslation.Instance);
        var error = viewItem.TagSync.Error;
        if (error != null)
            _errorService.ShowError(error);

        _closePopupWindow(sender);
    }

    /// <summary>
    /// Disposes each outlet and clears it; the null checks make a second call do nothing.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if (btnSendDataError != null)
        {
            btnSendDataError.Dispose();
            btnSendDataError = null;
        }

        if (btnTagSyncError != null)
        {
            btnTagSyncError.Dispose();
            btnTagSyncError = null;
        }

        if (lblSentAt != null)
        {
            lblSentAt.Dispose();
            lblSentAt = null;
        }

        if (lblTagsSyncedAt != null)
        {
            lblTagsSyncedAt.Dispose();
            lblTagsSyncedAt = null;
        }

        if (SendNowButton != null)
        {
            SendNowButton.Dispose();
            SendNowButton = null;
        }
    }
}
