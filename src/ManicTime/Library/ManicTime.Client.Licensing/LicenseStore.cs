/*
 * Keeps one JSON record per data folder with the trial's start and the current licence fields, and
 * builds a fresh License from it on every Get. Create either returns a trial, writing the start
 * time only the first time, or activates a name and key against the licence service. Save writes
 * the licence over the record and keeps TrialStarted, then updates License.Current and pushes the
 * status to Observe's subscribers. The read-then-write steps run under _fileLock.
 */
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Licensing;

// The licence in <data folder>/License/license.json, which keeps the trial's first day whatever licence follows.
public class LicenseStore : ILR, ILU, IObservableLicenseStatus
{
    private const int TrialDays = 30;
    private readonly GlobalAppSettings _settings;
    private readonly HttpClient _http = new();
    private readonly object _fileLock = new();
    /// <summary>
    /// Seeded from the file, so a new subscriber gets the current status at once; Observe drops
    /// repeated values.
    /// </summary>
    private readonly BehaviorSubject<LicenseStatus> _status;

    public LicenseStore(GlobalAppSettings settings)
    {
        _settings = settings;
        // Needs _settings assigned first, since LicenseStatus reads the file through it.
        _status = new BehaviorSubject<LicenseStatus>(LicenseStatus);
    }

    public LicenseStatus LicenseStatus => License.StatusOf(Get());

    public IObservable<LicenseStatus> Observe() => _status.DistinctUntilChanged();

    public License? Get()
    {
        var s = Read();
        // A record without a Type, as when the file is missing, gives null. Each call also sets
        // License.Current.
        return License.Current = s.Type == null ? null : new License
        {
            LicenseType = s.Type.Value, Name = s.Name ?? "", LicenseKey = s.Key ?? "", LicenseData = s.Data ?? "",
            FreeUpgradeExpirationDate = s.Renews, TrialDaysLeft = DaysLeft(s.TrialStarted)
        };
    }

    /// <summary>
    /// Example: a trial with 28 days left and an empty name gives "Trial  28", with two spaces.
    /// </summary>
    public string? GetLicenseString() => Get() is { } l ? $"{l.LicenseType} {l.Name} {l.TrialDaysLeft}" : null;

    public License Create(CreateLicense createLicense)
    {
        if (createLicense.Type == LicenseType.Professional)
            return Activate(createLicense.Name, createLicense.Key);
        if (createLicense.Type != LicenseType.Trial)
            throw new ArgumentOutOfRangeException(nameof(createLicense));
        lock (_fileLock)
        {
            var stored = Read();
            // The start is written only once, so creating a trial again never restarts the 30
            // days.
            if (stored.TrialStarted == null)
                Write(stored = stored with { TrialStarted = ObservableClock.Now });
            // The trial's type is not written here; it is stored only when Save is called.
            return new License { LicenseType = LicenseType.Trial, TrialDaysLeft = DaysLeft(stored.TrialStarted) };
        }
    }

    public void Save(License license)
    {
        // Reading and writing under the lock keeps a trial start written by Create from being
        // overwritten.
        lock (_fileLock)
            Write(Read() with
            {
                Type = license.LicenseType, Name = license.Name, Key = license.LicenseKey, Data = license.LicenseData,
                Renews = license.FreeUpgradeExpirationDate
            });
        // Current and the published status come from the object passed in, not from a re-read of
        // the file.
        License.Current = license;
        _status.OnNext(license.Status);
    }

    // Name and key go to the licence service (webClient.licenseServiceUrl).
    private License Activate(string? name, string? key)
    {
        Activation? answer = null;
        var data = "";
        // A blank name or key skips the request; answer stays null, and the throw below asks for
        // both.
        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(key))
        {
            try
            {
                var url = _settings.GetSnapshot().Get("webClient.licenseServiceUrl")!.TrimEnd('/') + "/activate";
                using var response = _http.PostAsJsonAsync(url, new { name, key }).GetAwaiter().GetResult();
                // A non-success status throws HttpRequestException, which the catch turns into a
                // failed activation with its message. The raw body becomes LicenseData.
                data = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().GetAwaiter().GetResult();
                answer = JsonSerializer.Deserialize<Activation>(data, JsonSerializerOptions.Web);
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
            {
                answer = new Activation(false, e.Message);
            }
        }
        // Example: a reply with Activated false and message M throws CannotActivate with M, while
        // a reply that deserializes to null uses the fixed text.
        if (answer is not { Activated: true })
            throw new LicenseException(LicenseError.CannotActivate, answer?.Message ?? "Enter the licence name and key.");
        return new License { LicenseType = LicenseType.Professional, Name = name!, LicenseKey = key!, LicenseData = data };
    }

    private static int DaysLeft(DateTimeOffset? started) =>
        started == null ? 0 : Math.Clamp(TrialDays - (ObservableClock.Now.Date - started.Value.Date).Days, 0, TrialDays);

    private string FilePath => Path.Combine(_settings.GetSnapshot().DataDir(), "License", "license.json");

    private Stored Read()
    {
        var path = FilePath;
        // A missing file gives an all-null record, which Get turns into no licence.
        return File.Exists(path) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(path), JsonSerializerOptions.Web)! : new();
    }

    private void Write(Stored stored)
    {
        var path = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(stored, JsonSerializerOptions.Web));
    }

    private sealed record Stored(
        DateTimeOffset? TrialStarted = null, LicenseType? Type = null, string? Name = null, string? Key = null,
        string? Data = null, DateTime? Renews = null);

    private sealed record Activation(bool Activated, string? Message);
}
