/*
 * Maps known schema names to display names.
 */
namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    /// <summary>
    /// Keys compare ordinally ignoring case, so a name that differs only in letter case finds the
    /// same entry.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ManicTime/Applications"] = "Applications",
        ["ManicTime/Documents"] = "Documents",
        ["ManicTime/Tags"] = "Tags",
        ["ManicTime/Screenshots"] = "Screenshots"
    };

    /// <summary>Null for a schema it does not know.</summary>
    public static string? GetDisplayName(string schemaName) => DisplayNames.GetValueOrDefault(schemaName);
}
