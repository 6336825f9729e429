using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared.AppSettings;
using Tests.Client;

namespace Tests.Wizard;

// The library's wizard objects over a fresh data folder, pointed at the stand-in server.
public static class StandIn
{
    public static (ConfigurationService Service, LicenseStore Store, GlobalAppSettings Settings) Create(this StandInServer server, string device)
    {
        // Each call makes a new temporary directory, so settings and licences saved by one caller
        // do not show up for another.
        var settings = new DynamicSettings()
            .Update("paths.dataDir", Directory.CreateTempSubdirectory().FullName)
            .Update("webClient.licenseServiceUrl", server.Url + "license/")
            .Update("server.deviceName", device);
        var global = new GlobalAppSettings(new MemorySettingsSource(settings));
        var store = new LicenseStore(global);
        return (new ConfigurationService(global, store, store, new TestServerConnection(), new CloudLicenseService(global, store)), store, global);
    }
}
