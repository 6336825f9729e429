namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

using State = ConfigurationState.ConfigurationState;

public enum ConfigurationResponseAction
{
    Next,
    Finish,
    Cancel,
    ShowEditServer
}

public enum ConfigurationButtons
{
    NextCancel,
    OkCancel,
    OkHidden,
    CancelHidden,
    OkCloseWindow,
    NextCloseWindow,
    Hidden
}

public enum ConfigurationRequestAction
{
    NextStep,
    Cancel
}

// Skip the page, or show it with these buttons; the positive one leads to ResponseAction.
public sealed record ViewConfigurationResult(bool IsSkip, ConfigurationButtons Buttons, ConfigurationResponseAction ResponseAction)
{
    public static ViewConfigurationResult Skip { get; } = new(true, default, default);

    public static ViewConfigurationResult LoadWithConfiguration(ConfigurationButtons buttons, ConfigurationResponseAction action) =>
        new(false, buttons, action);
}

// A page; it cancels a step (and stays) by throwing OperationCanceledException.
public interface IConfigurationView
{
    Task<ViewConfigurationResult> ConfigureAsync(State state, CancellationToken cancellationToken);

    Task<State> ConfirmAsync(State state, CancellationToken cancellationToken);

    // Set by a page whose cancel means another response (ShowEditServer: back to the server page).
    ConfigurationResponseAction? CustomResponseAction => null;
}

public class ConfigurationWizardController;
