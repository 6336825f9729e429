/*
 * Pairs a settings tree with its scope. Global is the only scope, and lists of these carry the
 * layers that settings sources publish.
 */
namespace Oblatix.ManicTime.Shared.AppSettings;

public enum SettingsScope
{
    Global
}

public class ScopedDynamicSettings(SettingsScope scope, DynamicSettings settings)
{
    public SettingsScope Scope { get; } = scope;

    public DynamicSettings Settings { get; } = settings;

    public static IReadOnlyList<ScopedDynamicSettings> GlobalList(DynamicSettings settings) => [new ScopedDynamicSettings(SettingsScope.Global, settings)];
}

/// <summary>
/// GlobalSingle uses SingleOrDefault, so a list with two global entries throws
/// InvalidOperationException.
/// </summary>
public static class ScopedDynamicSettingsExtensions
{
    /// <summary>The list's global settings; empty settings when it has none.</summary>
    public static DynamicSettings GlobalSingle(this IReadOnlyList<ScopedDynamicSettings> list) =>
        list.SingleOrDefault(s => s.Scope == SettingsScope.Global)?.Settings ?? new DynamicSettings();
}
