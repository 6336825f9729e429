namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

using State = ConfigurationState.ConfigurationState;

public enum ConfigurationResponseAction
{
    Next,
    Finish,
    Cancel,
    // A page's cancel that goes back to the server's address and user.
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

// A page's answer: skip it, or show it with these buttons; its positive button leads to ResponseAction.
public sealed class ViewConfigurationResult
{
    public static ViewConfigurationResult Skip { get; } = new() { IsSkip = true };

    public bool IsSkip { get; private init; }

    public ConfigurationButtons Buttons { get; private init; }

    public ConfigurationResponseAction ResponseAction { get; private init; }

    public static ViewConfigurationResult LoadWithConfiguration(ConfigurationButtons buttons, ConfigurationResponseAction action) =>
        new() { Buttons = buttons, ResponseAction = action };
}

// A wizard page. It cancels a step (the wizard stays on it) by throwing OperationCanceledException.
public interface IConfigurationView
{
    Task<ViewConfigurationResult> ConfigureAsync(State state, CancellationToken cancellationToken);

    Task<State> ConfirmAsync(State state, CancellationToken cancellationToken);

    // A page that presses Next itself (the app's OverridesNextCommand) says so: Next stays disabled.
    Task OnActivatedAsync(Action<bool> overrideNextStepCommand)
    {
        if (GetType().GetProperty("OverridesNextCommand")?.GetValue(this) is true)
            overrideNextStepCommand(true);
        return Task.CompletedTask;
    }
}

// Kept by the wizard window.
public class ConfigurationWizardController;
