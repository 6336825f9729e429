/*
 * Holds runtime-only settings as a single global entry that starts with an override marker set to
 * forbid, and replaces the whole list on each update.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Mac.AppSettings;

public class RuntimeSettingsSource : MemorySettingsSource
{
    public RuntimeSettingsSource(DynamicSettings settings) : base(settings)
    {
        Settings = [new ScopedDynamicSettings(SettingsScope.Global, new DynamicSettings().Update("_override", "forbid"))];
    }

    public new DynamicSettings Update(string path, object value)
    {
        // Builds on the current global entry, so earlier updates and the marker are kept.
        var updated = Settings.GlobalSingle().Update(path, value);
        Settings = ScopedDynamicSettings.GlobalList(updated);
        return updated;
    }
}
