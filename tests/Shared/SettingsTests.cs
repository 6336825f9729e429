/*
 * Tests GlobalAppSettings layering: defaults first, then the sources in the order given, then user
 * changes that an updater commits to Settings/settings.json under paths.dataDir. Create sets
 * defaults with dataDir in a unique temporary folder and a.x as "default". Dispose removes that
 * folder. The tests cover saving, override order and its "forbid" markers, change publishing, and
 * which day an away-notification suspension applies to under a day-start shift.
 */
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.Web;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Time;

namespace Tests.Shared;

public sealed class SettingsTests : IDisposable
{
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dataDir))
            Directory.Delete(_dataDir, true);
    }

    private GlobalAppSettings Create(params IDynamicSettingsSource[] sources) =>
        new(sources) { Defaults = new DynamicSettings().Update("paths.dataDir", _dataDir).Update("a.x", "default") };

    [Fact]
    public async Task User_changes_are_saved_to_the_data_folder_and_read_by_a_new_instance()
    {
        // The changes reach the file only through CommitAsync. A new instance over the same folder
        // reads both back, including the one made with UpdateOptions.Undoing.
        using (var updater = await Create().GetUpdaterAsync())
        {
            updater.Update("errorReports.email", "me@example.com");
            updater.Update("tracking.dontShowAccessibilityView", true, UpdateOptions.Undoing);
            await updater.CommitAsync();
        }

        Assert.True(File.Exists(Path.Combine(_dataDir, "Settings", "settings.json")));
        var snapshot = Create().GetSnapshot();
        Assert.Equal("me@example.com", snapshot.Get("errorReports.email"));
        Assert.True(snapshot.Get<bool>("tracking.dontShowAccessibilityView"));
    }

    [Fact]
    public async Task Later_layers_win_unless_an_earlier_source_forbids_override()
    {
        // The first source's "_override":"forbid" locks its a.y against the user write and the
        // later source. a.x takes the user value over the default. a.z comes from the last source,
        // since no other layer sets it.
        var forbidding = new MemorySettingsSource(new DynamicSettings("""{"_override":"forbid","a":{"y":"locked"}}"""));
        var last = new MemorySettingsSource(new DynamicSettings("""{"a":{"y":"last","z":"last"}}"""));
        var settings = Create(forbidding);
        settings.AddSource(last);
        using (var updater = await settings.GetUpdaterAsync())
        {
            updater.Update("a.x", "user");
            updater.Update("a.y", "user");
            await updater.CommitAsync();
        }

        var snapshot = settings.GetSnapshot();
        Assert.Equal("user", snapshot.Get("a.x"));
        Assert.Equal("locked", snapshot.Get("a.y"));
        Assert.Equal("last", snapshot.Get("a.z"));

        // The source publishes its change, and the next snapshot sees it.
        var published = 0;
        // Observer counts OnNext calls. A single Update publishes exactly once, and the next
        // snapshot has the new value.
        using var subscription = last.Subscribe(new Observer(() => published++));
        last.Update("a.z", "changed");
        Assert.Equal(1, published);
        Assert.Equal("changed", settings.GetSnapshot().Get("a.z"));
    }

    [Fact]
    public void A_key_marked_AllowOverride_forbid_keeps_its_value_while_its_siblings_change()
    {
        // The _releaseDateAllowOverride marker locks only releaseDate. Its sibling name still
        // takes the later value, and the marker key itself is missing from the snapshot.
        var deployment = new MemorySettingsSource(new DynamicSettings(
            """{"application":{"_releaseDateAllowOverride":"forbid","releaseDate":"2026-06-01","name":"first"}}"""));
        var later = new MemorySettingsSource(new DynamicSettings(
            """{"application":{"releaseDate":"2030-01-01","name":"second"}}"""));

        var snapshot = Create(deployment, later).GetSnapshot();

        Assert.Equal("2026-06-01", snapshot.Get("application.releaseDate"));
        Assert.Equal("second", snapshot.Get("application.name"));
        Assert.Null(snapshot.Get("application._releaseDateAllowOverride"));
    }

    [Theory]
    [InlineData(3, true)]   // 03:00 with the day starting at 04:00 still belongs to the 9th
    [InlineData(5, false)]  // 05:00 is the 10th
    public async Task Day_start_shift_moves_early_hours_to_the_previous_day(int hour, bool suspended)
    {
        var settings = Create();
        settings.SetWebClient();
        using (var updater = await settings.GetUpdaterAsync())
        {
            updater.Update("general.dayStartShift", "04:00:00");
            updater.Update("awayNotification.suspendedForDate", "2024-05-09");
            await updater.CommitAsync();
        }
        var snapshot = settings.GetSnapshot();
        // With a shift of 04:00, 03:00 on the 10th maps to the 9th, which equals suspendedForDate,
        // so notifications are suspended. 05:00 maps to the 10th, so they are not.
        var now = new DateTimeOffset(new DateTime(2024, 5, 10, hour, 0, 0, DateTimeKind.Local));

        var today = now.ToLocalDateOnly(snapshot.GetDayStartShift());

        Assert.Equal(suspended, snapshot.ShouldSuspendAwayNotificationForDate(today));
    }

    /// <summary>
    /// Turns each OnNext into the callback and ignores errors and completion.
    /// </summary>
    private sealed class Observer(Action onNext) : IObserver<IReadOnlyList<ScopedDynamicSettings>>
    {
        public void OnNext(IReadOnlyList<ScopedDynamicSettings> value) => onNext();

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}
