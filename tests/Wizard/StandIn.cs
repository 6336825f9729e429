using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Tests.Wizard;

// The stand-in server on a free port, with its shipped seed; settings in a temporary data folder point at it.
public sealed class StandIn : IDisposable
{
    private readonly Process _process;

    public StandIn()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Tracker.slnx")))
            root = Path.GetDirectoryName(root)!;
        var dll = Directory.GetFiles(Path.Combine(root, "stubs/Server/bin"), "Server.dll", SearchOption.AllDirectories)
            .OrderBy(File.GetLastWriteTimeUtc).Last();
        _process = Process.Start(new ProcessStartInfo("dotnet", [dll, $"{port}", Path.Combine(root, "stubs/Server/seed.json")])
            { RedirectStandardOutput = true })!;
        Url = $"http://127.0.0.1:{port}";
        using var http = new HttpClient();
        for (var i = 0; ; i++)
        {
            try
            {
                http.GetAsync(Url + "/server/api/me").Wait();
                break;
            }
            catch (Exception) when (i < 150)
            {
                Thread.Sleep(100);
            }
        }
    }

    public string Url { get; }

    public void Dispose() => _process.Kill();

    public (ConfigurationService Service, LicenseStore Store, GlobalAppSettings Settings) Create(string device, params (string, object)[] more)
    {
        var settings = new DynamicSettings()
            .Update("paths.dataDir", Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N")))
            .Update("webClient.licenseServiceUrl", Url + "/license/")
            .Update("webClient.cloudAuthority", Url + "/cloud")
            .Update("webClient.cloudClientId", "mac-client")
            .Update("server.deviceName", device);
        foreach (var (key, value) in more)
            settings = settings.Update(key, value);
        var global = new GlobalAppSettings(new MemorySettingsSource(settings));
        var store = new LicenseStore(global);
        return (new ConfigurationService(global, store, store, new TestServerConnection(), new CloudLicenseService(global, store)), store, global);
    }
}
