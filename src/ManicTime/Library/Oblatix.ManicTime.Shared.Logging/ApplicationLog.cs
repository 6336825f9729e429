namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>Writes errors to standard error and, when LogDirectory is set, appends them to error.log there.</summary>
public static class ApplicationLog
{
    private static readonly object SyncRoot = new();

    public static string? LogDirectory { get; set; }

    public static void WriteError(Exception ex) => WriteError(ex.ToString());

    public static void WriteError(string message)
    {
        var line = $"{DateTimeOffset.Now:O} ERROR {message}{Environment.NewLine}";
        lock (SyncRoot)
        {
            Console.Error.Write(line);
            if (string.IsNullOrEmpty(LogDirectory))
                return;
            try
            {
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(Path.Combine(LogDirectory, "error.log"), line);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Logging must never fail the caller; standard error already has the line.
            }
        }
    }
}
