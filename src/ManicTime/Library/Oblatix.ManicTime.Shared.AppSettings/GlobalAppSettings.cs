using System.Text.Json;
using System.Text.Json.Nodes;

using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Helpers;

namespace Oblatix.ManicTime.Shared.AppSettings;

public enum UpdateOptions
{
    None,
    /// <summary>Marks the change as one the user may undo; it is stored like any other.</summary>
    Undoing
}

public interface IGlobalAppSettingsSnapshot
{
    string? Get(string path);

    T Get<T>(string path);
}

/// <summary>
/// The application's settings: Defaults, then the user's file (&lt;paths.dataDir&gt;/Settings/settings.json), then the
/// sources in order; later layers win. A layer holding "_override": "forbid" locks the values it sets, and a key with a
/// sibling "_&lt;key&gt;AllowOverride": "forbid" is locked; later layers cannot change locked values.
/// </summary>
public class GlobalAppSettings
{
    private readonly List<IDynamicSettingsSource> _sources = [];
    private readonly AsyncLock _updateLock = new();
    private readonly object _userLock = new();
    private string? _userFilePath;
    private DynamicSettings _user = new();

    public GlobalAppSettings(params IDynamicSettingsSource[] sources)
    {
        _sources.AddRange(sources);
    }

    public DynamicSettings Defaults { get; set; } = new();

    public void AddSource(IDynamicSettingsSource source)
    {
        lock (_sources)
            _sources.Add(source);
    }

    public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(Merge([Defaults, GetUserSettings(), .. SourceSettings()]));

    public async Task<GlobalAppSettingsUpdater> GetUpdaterAsync()
    {
        var held = await _updateLock.TryLockAsync().ConfigureAwait(false);
        return new GlobalAppSettingsUpdater(GetUserSettings(), Commit, held);
    }

    private DynamicSettings[] SourceSettings()
    {
        lock (_sources)
            return _sources.Select(s => s.Settings.GlobalSingle()).ToArray();
    }

    /// <summary>The user's file lies in the data folder, which the other layers name.</summary>
    private string? UserFilePath()
    {
        var dataDir = Merge([Defaults, .. SourceSettings()]).Get("paths.dataDir");
        return string.IsNullOrEmpty(dataDir) ? null : Path.Combine(dataDir, "Settings", "settings.json");
    }

    /// <summary>Read again whenever the data folder changes; without one, user settings live in memory.</summary>
    private DynamicSettings GetUserSettings()
    {
        var path = UserFilePath();
        lock (_userLock)
        {
            if (path != _userFilePath)
            {
                var text = string.Empty;
                if (path != null)
                    IOHelper.PerformIOActionWithRetry(() => text = File.Exists(path) ? File.ReadAllText(path) : string.Empty);
                _user = new DynamicSettings(text);
                _userFilePath = path;
            }
            return _user;
        }
    }

    private async Task Commit(DynamicSettings user)
    {
        var path = UserFilePath();
        if (path != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var temp = path + ".tmp";
            await File.WriteAllTextAsync(temp, user.Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }))
                .ConfigureAwait(false);
            IOHelper.PerformIOActionWithRetry(() => File.Move(temp, path, true));
        }
        lock (_userLock)
        {
            _user = user;
            _userFilePath = path;
        }
    }

    internal static DynamicSettings Merge(IEnumerable<DynamicSettings> layers)
    {
        var result = new JsonObject();
        var locked = new List<string>();
        foreach (var layer in layers)
            MergeObject(result, layer.Root, "", layer.Get("_override") == "forbid", locked);
        return new DynamicSettings(result);
    }

    private static void MergeObject(JsonObject target, JsonObject layer, string prefix, bool lockAll, List<string> locked)
    {
        foreach (var (key, value) in layer)
        {
            if (key == "_override" || key.StartsWith('_') && key.EndsWith("AllowOverride"))
                continue;
            var path = prefix + key;
            // A locked value, or one inside a locked object, stays as it is.
            if (locked.Any(l => l == path || path.StartsWith(l + ".")))
                continue;
            var forbid = layer["_" + key + "AllowOverride"]?.ToString() == "forbid";
            // Objects are merged key by key, so the markers inside them apply.
            var replacesLocked = locked.Any(l => l.StartsWith(path + "."));
            if (value is JsonObject obj)
            {
                if (target[key] is not JsonObject targetObj)
                {
                    if (replacesLocked)
                        continue;
                    target[key] = targetObj = new JsonObject();
                }
                MergeObject(targetObj, obj, path + ".", lockAll, locked);
            }
            else
            {
                if (replacesLocked)
                    continue;
                target[key] = value?.DeepClone();
                forbid |= lockAll;
            }
            if (forbid)
                locked.Add(path);
        }
    }

    private sealed class Snapshot(DynamicSettings settings) : IGlobalAppSettingsSnapshot
    {
        public string? Get(string path) => settings.Get(path);

        public T Get<T>(string path) => settings.Get<T>(path);
    }
}

/// <summary>Changes the user's settings; one updater at a time, until it is disposed.</summary>
public class GlobalAppSettingsUpdater : IDisposable
{
    private readonly Func<DynamicSettings, Task> _commit;
    private readonly IDisposable _held;
    private DynamicSettings _settings;

    internal GlobalAppSettingsUpdater(DynamicSettings settings, Func<DynamicSettings, Task> commit, IDisposable held)
    {
        _settings = settings;
        _commit = commit;
        _held = held;
    }

    public void Update(string path, object value, UpdateOptions options = UpdateOptions.None) => _settings = _settings.Update(path, value);

    /// <summary>Writes the user's settings to their file.</summary>
    public Task CommitAsync() => _commit(_settings);

    public void Dispose() => _held.Dispose();
}

public static class GlobalAppSettingsSnapshotExtensions
{
    public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) =>
        snapshot.Get("paths.dataDir") is { Length: > 0 } dir ? dir : throw new InvalidOperationException("paths.dataDir is not set.");
}
