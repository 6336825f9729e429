using System.Text;

using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.ErrorReports;

/// <summary>Saves error reports as text files.</summary>
/// <param name="reportsFolder">Where to save; null means "ErrorReports" beside the log folder (in the data folder), or in the temp folder without a log folder.</param>
public class ErrorReportService(string? reportsFolder)
{
    public string ReportsFolder => reportsFolder ?? Path.Combine(ApplicationLog.LogDirectory is { Length: > 0 } log
        ? Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(log)))!
        : Path.GetTempPath(), "ErrorReports");

    /// <summary>Writes one report and returns its path.</summary>
    public async Task<string> SaveAsync(ExceptionInfo info, string applicationVersion, string email, string comment, string license,
        CancellationToken ct)
    {
        var now = DateTimeOffset.Now;
        var text = new StringBuilder()
            .AppendLine($"Time: {now:O}")
            .AppendLine($"Version: {applicationVersion}")
            .AppendLine($"Email: {email}")
            .AppendLine($"License: {license}")
            .AppendLine($"Error code: {info.ErrorCodeInfo?.Code}")
            .AppendLine($"Message: {info.Message}")
            .AppendLine("Comment:").AppendLine(comment)
            .AppendLine("Details:").AppendLine(info.Details)
            .ToString();
        var folder = ReportsFolder;
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"error-{now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}.txt");
        await File.WriteAllTextAsync(path, text, ct).ConfigureAwait(false);
        return path;
    }
}
