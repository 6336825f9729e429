/*
 * Defines the licence types, statuses and errors, the read and update interfaces, and License,
 * whose Status is computed on each read against ObservableClock.Now. A trial is valid while days
 * remain, and a subscription while FreeUpgradeExpirationDate is later than now. Professional and
 * Offline licences are always valid.
 */
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Licensing;

public enum LicenseType
{
    Trial,
    Professional,
    Subscription,
    Offline
}

public enum LicenseStatus
{
    Unknown,
    Valid,
    Expired,
    Missing
}

public enum LicenseError
{
    CannotActivate,
    TemporaryLicenseExpired
}

public static class LicenseStatusHelper
{
    public static bool IsValid(this LicenseStatus status) => status == LicenseStatus.Valid;
}

public interface ILR
{
    License? Get();

    string? GetLicenseString();
}

public interface ILU
{
    // A trial or an activated key; throws LicenseException.
    License Create(CreateLicense createLicense);

    // Stores the licence and publishes its status.
    void Save(License license);
}

public interface IObservableLicenseStatus
{
    LicenseStatus LicenseStatus { get; }

    IObservable<LicenseStatus> Observe();
}

public record CreateLicense(LicenseType Type, string? Name, string? Key, string? LicenseData)
{
    public static CreateLicense Trial { get; } = new(LicenseType.Trial, null, null, null);
}

public class LicenseException(LicenseError error, string message) : Exception(message)
{
    public LicenseError Error { get; } = error;
}

public class License
{
    /// <summary>
    /// Last licence read or saved by LicenseStore; null until one of them runs.
    /// </summary>
    public static License Current { get; internal set; }

    public LicenseType LicenseType { get; internal init; }

    public string Name { get; internal init; } = string.Empty;

    public string LicenseKey { get; internal init; } = string.Empty;

    // For a subscription: the access token.
    public string LicenseData { get; internal init; } = string.Empty;

    public DateTime? FreeUpgradeExpirationDate { get; internal init; }

    public int TrialDaysLeft { get; internal init; }

    public LicenseStatus Status => LicenseType switch
    {
        LicenseType.Trial => TrialDaysLeft > 0 ? LicenseStatus.Valid : LicenseStatus.Expired,
        LicenseType.Subscription => FreeUpgradeExpirationDate > ObservableClock.Now.DateTime ? LicenseStatus.Valid : LicenseStatus.Expired,
        _ => LicenseStatus.Valid
    };

    /// <summary>
    /// No licence at all is Missing, never Expired.
    /// </summary>
    public static LicenseStatus StatusOf(License? license) => license?.Status ?? LicenseStatus.Missing;
}
