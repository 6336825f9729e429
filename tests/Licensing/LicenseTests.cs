/*
 * Tests LicenseStore trial licenses and the refusal of professional keys, using a store and
 * settings that server.Create returns for a device name. The trial test pins ObservableClock to
 * chosen days and resets it in finally, so later tests in the collection see real time again. A
 * new LicenseStore built over the same settings shows what was saved.
 */
using Tests.Client;
using ManicTime.Client.Licensing;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Tests.Wizard;

namespace Tests.Licensing;

[Collection("ObservableClock")]
public sealed class LicenseTests(StandInServer server) : IClassFixture<StandInServer>
{
    [Fact]
    public void Trial_runs_30_days_from_first_creation_and_is_stored()
    {
        var start = DateTimeOffset.Now;
        try
        {
            ObservableClock.Override = () => start;
            var (_, store, settings) = server.Create("Test Mac");
            var statuses = new List<LicenseStatus>();
            // Collects every LicenseStatus the store publishes. The Create call below does not
            // save, so only the initial Missing and the Valid after Save appear.
            using var _ = store.Observe().Subscribe(statuses.Add);
            Assert.Equal(30, store.Create(CreateLicense.Trial).TrialDaysLeft);

            ObservableClock.Override = () => start.AddDays(10);
            // The trial counts 30 days from the pinned start. Ten days in, a saved trial read by a
            // new store has 20 days left. At day 31 it has 0 days left and the status is Expired.
            store.Save(new LicenseStore(settings).Create(CreateLicense.Trial));
            Assert.Equal([LicenseStatus.Missing, LicenseStatus.Valid], statuses);

            var read = new LicenseStore(settings);
            Assert.Equal((LicenseType.Trial, 20, LicenseStatus.Valid), (read.Get()!.LicenseType, read.Get()!.TrialDaysLeft, read.LicenseStatus));
            ObservableClock.Override = () => start.AddDays(31);
            Assert.Equal((0, LicenseStatus.Expired), (read.Create(CreateLicense.Trial).TrialDaysLeft, read.LicenseStatus));
        }
        finally
        {
            ObservableClock.Override = null;
        }
    }

    [Theory]
    [InlineData("Jane", "KEY-1", "Invalid license key or name.")]
    [InlineData("", "", "Enter the licence name and key.")]
    public void A_professional_key_is_refused(string name, string key, string message)
    {
        var (_, store, _) = server.Create("Test Mac");
        // Both a wrong key and empty fields fail with CannotActivate; only the message differs.
        var error = Assert.Throws<LicenseException>(() => store.Create(new CreateLicense(LicenseType.Professional, name, key, null)));
        Assert.Equal((LicenseError.CannotActivate, message), (error.Error, error.Message));
    }
}
