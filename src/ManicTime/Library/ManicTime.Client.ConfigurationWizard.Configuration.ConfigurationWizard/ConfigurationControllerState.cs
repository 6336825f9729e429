using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using Oblatix.ManicTime.Shared.Logging;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

using State = ConfigurationState.ConfigurationState;
using Step = (ConfigurationResponseAction, IConfigurationView, ConfigurationControllerState);

// Where the wizard is. Pages are visited in Flow's order, whatever the factories' order; a page tells from
// the state whether it is skipped, and a skipped page still confirms its preset.
public sealed class ConfigurationControllerState
{
    private static readonly Type[] Flow =
    [
        typeof(IConfigurationSourceConfigurationView), typeof(ICloudCredentialsConfigurationView),
        typeof(IServerCredentialsConfigurationView), typeof(IDeviceSelectionConfigurationView),
        typeof(IPublishSettingsConfigurationView), typeof(ILocalLicenseConfigurationView), typeof(IFinishConfigurationView)
    ];

    private static readonly int CloudPage = Array.IndexOf(Flow, typeof(ICloudCredentialsConfigurationView));
    private static readonly int ServerPage = Array.IndexOf(Flow, typeof(IServerCredentialsConfigurationView));

    private readonly Pages _pages;
    private readonly int _index;
    private readonly bool _last;

    private ConfigurationControllerState(Pages pages, State state, int index, IConfigurationView? view, ViewConfigurationResult? result)
    {
        (_pages, State, _index, View) = (pages, state, index, view);
        ButtonConfiguration = result?.Buttons;
        _last = result?.ResponseAction == ConfigurationResponseAction.Finish;
    }

    public State State { get; }

    internal IConfigurationView? View { get; }

    // The shell asks the current step for the next one.
    public ConfigurationControllerState CurrentView => this;

    public ConfigurationButtons? ButtonConfiguration { get; }

    public static ConfigurationControllerState Create(State state, Func<IConfigurationView>[] views) =>
        new(new Pages(views), state, -1, null, null);

    // Off the calling (main) thread: pages wait there for the prompts they show on the main thread.
    public Task<Step> OnRequestNextStepAsync(ConfigurationRequestAction action) => Task.Run(() => StepAsync(action));

    private async Task<Step> StepAsync(ConfigurationRequestAction action)
    {
        try
        {
            // A cancel that means "back to the server page".
            if (action == ConfigurationRequestAction.Cancel)
                return View?.CustomResponseAction is ConfigurationResponseAction.ShowEditServer
                    ? await WalkAsync(State, ServerPage).ConfigureAwait(false)
                    : (ConfigurationResponseAction.Cancel, View, this);
            var state = View == null ? State : await View.ConfirmAsync(State, default).ConfigureAwait(false);
            return _last ? (ConfigurationResponseAction.Finish, View, this) : await WalkAsync(state, _index + 1).ConfigureAwait(false);
        }
        catch (Exception e) when (View != null)
        {
            // The page cancelled the step: stay on it.
            if (e is not OperationCanceledException)
                ApplicationLog.WriteError(e);
            return (ConfigurationResponseAction.Next, View, this);
        }
    }

    private async Task<Step> WalkAsync(State state, int from)
    {
        for (var i = from; i < Flow.Length; i++)
        {
            // The cloud page can't skip itself.
            if (i == CloudPage && state.Source != ConfigurationSource.Web || _pages.Get(Flow[i]) is not { } page)
                continue;
            var result = await page.ConfigureAsync(state, default).ConfigureAwait(false);
            if (!result.IsSkip)
                return (ConfigurationResponseAction.Next, page, new(_pages, state, i, page, result));
            state = await page.ConfirmAsync(state, default).ConfigureAwait(false);
        }
        return (ConfigurationResponseAction.Finish, View, new(_pages, state, Flow.Length, View, null));
    }

    // A factory is called once to learn its page's kind, then once per visit.
    private sealed class Pages(Func<IConfigurationView>[] factories)
    {
        private readonly IConfigurationView?[] _unused = new IConfigurationView?[factories.Length];
        private readonly Type?[] _kinds = new Type?[factories.Length];

        public IConfigurationView? Get(Type kind)
        {
            for (var i = 0; i < factories.Length; i++)
            {
                _kinds[i] ??= (_unused[i] = factories[i]()).GetType();
                if (!kind.IsAssignableFrom(_kinds[i]))
                    continue;
                var page = _unused[i] ?? factories[i]();
                _unused[i] = null;
                return page;
            }
            return null;
        }
    }
}
