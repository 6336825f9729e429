namespace Oblatix.ManicTime.Shared;

/// <summary>What an error report and the error dialogs need of an exception.</summary>
public class ExceptionInfo
{
    public ErrorCodeInfo? ErrorCodeInfo { get; init; }

    public string Message { get; init; } = string.Empty;

    /// <summary>The exception's full text, with inner exceptions and stack traces.</summary>
    public string Details { get; init; } = string.Empty;

    public static ExceptionInfo Create(Exception exception) => new()
    {
        ErrorCodeInfo = FindCode(exception) is { } code ? new ErrorCodeInfo(code) : null,
        Message = exception.Message,
        Details = exception.ToString()
    };

    /// <summary>The first "ErrorCode" in Data of the exception or of its inner exceptions.</summary>
    private static string? FindCode(Exception? exception)
    {
        if (exception == null)
            return null;
        if (exception.Data["ErrorCode"] is string { Length: > 0 } code)
            return code;
        var inner = exception is AggregateException aggregate ? aggregate.InnerExceptions : [exception.InnerException];
        return inner.Select(FindCode).FirstOrDefault(c => c != null);
    }
}

internal static class ErrorCodeExtensions
{
    /// <summary>Gives the exception the code that ExceptionInfo.Create finds.</summary>
    public static T WithErrorCode<T>(this T exception, string code) where T : Exception
    {
        exception.Data["ErrorCode"] = code;
        return exception;
    }
}

public class ErrorCodeInfo(string code)
{
    public string Code { get; } = code;
}
