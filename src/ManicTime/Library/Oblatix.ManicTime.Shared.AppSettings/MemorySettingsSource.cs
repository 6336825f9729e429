/*
 * Holds one global settings layer in memory and publishes each replacement list. Update applies
 * one change and then publishes the result.
 */
using System.Reactive.Subjects;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>Settings kept in memory; every assignment of Settings is published.</summary>
public class MemorySettingsSource : IDynamicSettingsSource
{
    /// <summary>
    /// Subject keeps no value, so a subscriber sees only the lists set after it subscribed, never
    /// the one set by the constructor.
    /// </summary>
    private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new();

    public MemorySettingsSource(DynamicSettings settings)
    {
        Settings = ScopedDynamicSettings.GlobalList(settings);
    }

    public IReadOnlyList<ScopedDynamicSettings> Settings
    {
        get;
        protected set
        {
            field = value ?? throw new ArgumentNullException(nameof(value));
            _subject.OnNext(value);
        }
    }

    public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);

    public DynamicSettings Update(string path, object value)
    {
        // GlobalSingle throws when the list holds two global entries.
        var updated = Settings.GlobalSingle().Update(path, value);
        Settings = ScopedDynamicSettings.GlobalList(updated);
        return updated;
    }
}
