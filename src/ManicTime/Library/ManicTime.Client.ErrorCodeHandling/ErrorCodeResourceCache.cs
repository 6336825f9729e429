using System.Text.Json;

namespace ManicTime.Client.ErrorCodeHandling;

/// <summary>
/// Help for known error codes, read once from ErrorCodeHelp.json (embedded): language, then
/// code, then the help.
/// </summary>
public class ErrorCodeResourceCache
{
    private readonly Lazy<Dictionary<string, Dictionary<string, ErrorCodeHelp>>> _help = new(Load);

    /// <summary>
    /// The help in that language, else in English; null for a code without help.
    /// </summary>
    public ErrorCodeHelp? GetHelp(ErrorCodeFilter filter, string language)
    {
        foreach (var lang in new[] { language, "en" })
        {
            if (_help.Value.TryGetValue(lang, out var byCode) && byCode.TryGetValue(filter.Code, out var help))
            {
                return help;
            }
        }
        return null;
    }

    private static Dictionary<string, Dictionary<string, ErrorCodeHelp>> Load()
    {
        using var stream = typeof(ErrorCodeResourceCache).Assembly.GetManifestResourceStream("ErrorCodeHelp.json")!;
        return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, ErrorCodeHelp>>>(stream, JsonSerializerOptions.Web)!;
    }
}

public class ErrorCodeHelp
{
    public string Title { get; init; } = "";
    public string Text { get; init; } = "";
}
