/*
 * Shows a macOS wizard page where the user picks which server timelines to publish and whether
 * screenshots are published. ConfigureAsync must run first: it gets the page preferences from
 * ConfigurationService and either skips the page or loads it. ViewWillAppear then builds one
 * checkbox per available timeline, plus a Screenshots checkbox, in a stack view. ConfirmAsync
 * turns the checked boxes, or the preferences when the page was skipped, into the selection passed
 * back to the service. The Tags checkbox carries a gray warning that shows only while it is
 * checked and the preferences allow it.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView;

[Register("PublishSettingsViewController")]
public class PublishSettingsViewController :
    NSViewController,
    IPublishSettingsConfigurationView,
    IConfigurationView,
    IConfigurationViewCommandInvoker,
    IOverrideResponseAction
{
    private readonly ConfigurationService _configurationService;
    private PublishSettingsViewPreferences _preferences;
    /// <summary>
    /// Pairs each timeline with its own checkbox, not the wrapper view around it. It is rebuilt on
    /// every appearance, and GetUiSettings reads it.
    /// </summary>
    private List<(SettingsServerTimeline Timeline, NSButton View)> _timelineList;
    private NSButton _publishScreenshotsButton;
    /// <summary>
    /// Stays null until SetInvokeCommands runs; until then the configure-connection button does
    /// nothing.
    /// </summary>
    private Action<Action<NSButton>> _invokeCancelCommand;
    /// <summary>
    /// Set only when a Tags timeline is among the available timelines.
    /// </summary>
    private NSTextField _tagMergeWarning;
    private NSStackView _stackPanel;
    private bool _showTagMergeWarningIfSendingTags;

    public PublishSettingsViewController(
        nint handle) : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public PublishSettingsViewController(
        NSCoder coder) : base(coder)
    {
        Initialize();
    }

    /// <summary>
    /// Only this constructor sets _configurationService, which ConfigureAsync needs.
    /// </summary>
    public PublishSettingsViewController(
        ConfigurationService configurationService)
        : base("PublishSettingsView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        Initialize();
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        // Depends on _preferences having been set by ConfigureAsync.
        _showTagMergeWarningIfSendingTags = _preferences.ShowTagMergeWarning;

        _timelineList =
            [];

        // Kept in a field so that ViewWillDisappear can detach it.
        var stackPanel = _stackPanel = new NSStackView(contentViewTimelines.Bounds) { Orientation = NSUserInterfaceLayoutOrientation.Vertical };

        _preferences
            .AvailableTimelines
            .Each(timeline =>
            {
                // Falls back to the raw schema name when no display name is known.
                var displayName = ChangeLogSchemas.GetDisplayName(timeline.SchemaName) ?? timeline.SchemaName;

                // The match ignores case, so "manictime/tags" in PublishTimelineTypes checks the
                // "ManicTime/Tags" timeline.
                var isChecked = _preferences.PublishTimelineTypes.Contains(timeline.SchemaName, StringComparer.OrdinalIgnoreCase);
                var isEnabled = _preferences.CanUpdateTimelines;

                // Only the Tags checkbox gets the warning wrapper. Either way the checkbox itself
                // is returned, so its State can be read later.
                var button = timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags") ? CreateCheckbox(displayName, isChecked, isEnabled, visible: true, InsertTagMergeWarning) : CreateCheckbox(displayName, isChecked, isEnabled, visible: true);

                _timelineList.Add((timeline, button));
            });

        // Created after the timeline boxes, so it sits last. When ShowPublishScreenshots is false
        // it is hidden but GetUiSettings still reads it.
        _publishScreenshotsButton = CreateCheckbox(
            title: "Screenshots",
            isChecked: _preferences.PublishScreenshots,
            isEnabled: _preferences.CanUpdatePublishScreenshots,
            visible: _preferences.ShowPublishScreenshots);

        contentViewTimelines.AddSubview(stackPanel);
        btnConfigureConnection.Activated += BtnConfigureConnectionOnActivated;
        btnConfigureConnection.Hidden = !_preferences.ShowEditServerCommands;
        // Sets the first visibility of the warning once all checkboxes exist.
        RefreshTagMergeWarning();
        return;

        // Puts the Tags checkbox and its warning side by side on one row.
        NSView InsertTagMergeWarning(NSView tagsCheckbox)
        {
            var tagsPanel = new NSStackView(contentViewTimelines.Bounds) { Orientation = NSUserInterfaceLayoutOrientation.Horizontal };
            tagsPanel.AddView(tagsCheckbox, NSStackViewGravity.Leading);

            var tagMergeWarning = new NSTextField
            {
                StringValue = "Your tags will be merged with tags from the server",
                Editable = false,
                Selectable = false,
                Bordered = false,
                DrawsBackground = false,
                TextColor = NSColor.Gray,
            };

            _tagMergeWarning = tagMergeWarning;
            tagsPanel.AddView(tagMergeWarning, NSStackViewGravity.Leading);
            return tagsPanel;
        }

        // Each call appends one row to stackPanel, in creation order, with its leading edge
        // aligned to the panel.
        NSButton CreateCheckbox(string title, bool isChecked, bool isEnabled, bool visible, Func<NSView, NSView> wrapper = null)
        {
            var button = new NSButton(new CGRect(0, 0, 75, 35))
            {
                Title = title
            };

            button.SetButtonType(NSButtonType.Switch);
            button.State = isChecked ? NSCellStateValue.On : NSCellStateValue.Off;
            button.Enabled = isEnabled;
            // Every checkbox, Screenshots included, re-evaluates the tag warning when toggled.
            button.Activated += SwitchViewOnActivated;

            var view = wrapper?.Invoke(button) ?? button;

            // Hiding is applied to the wrapper, so a hidden Tags row would hide its warning too.
            view.Hidden = !visible;
            stackPanel.AddView(view, NSStackViewGravity.Top);
            view.LeadingAnchor.ConstraintEqualTo(stackPanel.LeadingAnchor).Active = true;

            return button;
        }
    }

    public override void ViewWillDisappear()
    {
        // Unsubscribing keeps a later appearance from attaching the handler twice.
        btnConfigureConnection.Activated -= BtnConfigureConnectionOnActivated;
        // The checkboxes are built again when the view appears again.
        _stackPanel.RemoveFromSuperview();

        base.ViewWillDisappear();
    }

    public (SettingsServerTimeline[] timelines, bool publishScreenshots) GetUiSettings()
    {
        SettingsServerTimeline[] timelines = null;
        bool publishScreenshots = false;

        // InvokeOnMainThread waits until the block has run, so the locals are filled before the
        // return. The AppKit controls are only read on the main thread.
        InvokeOnMainThread(() =>
        {
            timelines = _timelineList
                .Where(entry => entry.View.State == NSCellStateValue.On)
                .Select(entry => entry.Timeline)
                .ToArray();

            publishScreenshots = _publishScreenshotsButton.State == NSCellStateValue.On;
        });

        return (timelines, publishScreenshots);
    }

    private void SwitchViewOnActivated(object sender, EventArgs e)
    {
        RefreshTagMergeWarning();
    }

    private void RefreshTagMergeWarning()
    {
        InvokeOnMainThread(() =>
        {
            // The Tags entry is matched as ViewWillAppear matched it. Without one there is no
            // checkbox and no warning field, and nothing to show.
            var shouldShow = _showTagMergeWarningIfSendingTags && _timelineList.FirstOrDefault(entry => entry.Timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags")).View?.State == NSCellStateValue.On;

            // Does nothing when there is no Tags row.
            _tagMergeWarning?.Hidden = !shouldShow;
        });
    }

    private void Initialize()
    {
    }

    public new PublishSettingsView View => (PublishSettingsView)base.View;

    /// <summary>
    /// The service call continues without the captured context, so the code after the await may run
    /// off the main thread. No UI is touched here.
    /// </summary>
    public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        (ConfigurationState newState, ConfigurationButtons buttons, ConfigurationResponseAction responseAction) = await _configurationService.ConfigurePublishSettingsViewAsync(state, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

        _preferences = newState.PublishSettingsViewPreferences;

        // A skipped page never appears, so no checkboxes are built for it.
        if (_preferences.Skip)
        {
            return ViewConfigurationResult.Skip;
        }

        return ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction);
    }

    /// <summary>
    /// When the page was skipped, _timelineList was never built. The selection is then taken from
    /// the preferences: the available timelines whose schema name is in PublishTimelineTypes,
    /// ignoring case, plus PublishScreenshots.
    /// </summary>
    public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        (SettingsServerTimeline[] timelines, bool publishScreenshots) = !_preferences.Skip ? GetUiSettings() : (_preferences.AvailableTimelines.Where(timeline => _preferences.PublishTimelineTypes.Contains(timeline.SchemaName, StringComparer.OrdinalIgnoreCase)).ToArray(), _preferences.PublishScreenshots);

        return Task.FromResult(_configurationService.ConfirmPublishSettingsView(state, timelines, publishScreenshots, false));
    }

    private void BtnConfigureConnectionOnActivated(object sender, EventArgs e)
    {
        // The custom response action is set before the cancel button is clicked, so the wizard
        // leaves the page asking to show the edit-server step.
        _invokeCancelCommand?.Invoke(cancelButton =>
        {
            CustomResponseAction = ConfigurationResponseAction.ShowEditServer;
            cancelButton.PerformClick(this);
        });
    }

    /// <summary>
    /// Of the commands given, only the cancel command is kept.
    /// </summary>
    public void SetInvokeCommands(
        Action<bool> setIsRefreshing,
        ref EventHandler onTaskCancel,
        Action<Action<NSButton>> invokeNextCommand,
        Action<Action<NSButton>> invokeCancelCommand)
    {
        _invokeCancelCommand = invokeCancelCommand;
    }

    public bool OverridesNextCommand => false;

    public ConfigurationResponseAction? CustomResponseAction { get; private set; }

    [Outlet]
    private NSButton btnConfigureConnection { get; set; }

    [Outlet]
    private NSView contentViewTimelines { get; set; }

    /// <summary>
    /// Disposes each outlet that is set and then clears it.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if(contentViewTimelines != null)
        {
            contentViewTimelines.Dispose();
            contentViewTimelines = null;
        }
        if(btnConfigureConnection != null)
        {
            btnConfigureConnection.Dispose();
            btnConfigureConnection = null;
        }
    }
}
