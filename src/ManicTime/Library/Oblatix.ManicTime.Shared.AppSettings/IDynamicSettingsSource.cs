namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>A layer of settings that publishes each new list it takes.</summary>
public interface IDynamicSettingsSource : IObservable<IReadOnlyList<ScopedDynamicSettings>>
{
    IReadOnlyList<ScopedDynamicSettings> Settings { get; }
}
