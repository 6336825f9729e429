/*
 * Exposes the contents of a settings file as an observable global settings list and never writes
 * back to the file. Refresh reads the file, skips text that has not changed, and otherwise parses
 * it into a new list. The Settings setter pushes each new list to subscribers. The subject replays
 * nothing, so subscribers receive only changes made after they subscribe.
 */
using System.Reactive.Subjects;

using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Mac.AppSettings;

public class ReadOnlyFileSettingsSource : IDynamicSettingsSource, IDisposable
{
    private readonly string _filePath;
    private readonly object _syncRoot = new object();
    private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new Subject<IReadOnlyList<ScopedDynamicSettings>>();

    private string? _settingsContent;

    public ReadOnlyFileSettingsSource(string filePath)
    {
        _filePath = filePath;
        // Starts with an empty list so Settings is never null, even before the first read.
        Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings());
        Refresh();
    }

    public IReadOnlyList<ScopedDynamicSettings> Settings
    {
        get;
        private set
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!ReferenceEquals(field, value))
            {
                field = value;
                _subject.OnNext(value);
            }
        }
    }

    public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);

    public void Dispose() => _subject.Dispose();

    public void Refresh()
    {
        lock (_syncRoot)
        {
            // A missing file reads as empty text, which yields empty settings rather than an
            // error.
            var settingsContent = string.Empty;
            IOHelper.PerformIOActionWithRetry(() =>
            {
                if (File.Exists(_filePath))
                    settingsContent = File.ReadAllText(_filePath);
            });

            // Unchanged text leaves Settings and subscribers untouched; the first refresh always
            // differs because the cached text starts as null.
            if (settingsContent == _settingsContent)
                return;

            _settingsContent = settingsContent;
            Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings(settingsContent));
        }
    }
}
