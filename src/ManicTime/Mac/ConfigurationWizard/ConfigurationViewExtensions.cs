using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard;

public static class ConfigurationViewExtensions
{
    /// <summary>
    /// A page that presses Next itself (IConfigurationViewCommandInvoker.OverridesNextCommand) keeps the shell's Next disabled.
    /// </summary>
    public static Task OnActivatedAsync(this IConfigurationView view, Action<bool> overrideNextStepCommand)
    {
        if (view is IConfigurationViewCommandInvoker { OverridesNextCommand: true })
            overrideNextStepCommand(true);
        return Task.CompletedTask;
    }
}
