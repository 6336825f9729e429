using ManicTime.Client.Licensing;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.ErrorCodeHandling;

/// <summary>
/// Selects the help for an error. The shipped help is the same for every version and licence,
/// so only the code selects it.
/// </summary>
public class ErrorCodeFilter
{
    private ErrorCodeFilter(string code)
    {
        Code = code;
    }

    internal string Code { get; }

    public static ErrorCodeFilter CreateFromErrorCodeAndClientInfo(ErrorCodeInfo errorCodeInfo, SystemInfo systemInfo, License? license) =>
        new(errorCodeInfo.Code);
}
