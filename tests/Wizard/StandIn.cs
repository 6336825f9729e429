using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Tests.Wizard;

// The stand-in server on a free port with its seed; settings point at it.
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
            .MaxBy(File.GetLastWriteTimeUtc);
        _process = Process.Start(new ProcessStartInfo("dotnet", [dll, $"{port}", Path.Combine(root, "stubs/Server/seed.json")])
            { RedirectStandardOutput = true })!;
        Url = $"http://127.0.0.1:{port}";
        using var http = new HttpClient();
        for (var i = 0; !http.GetAsync(Url + "/server/api/me").ContinueWith(t => t.IsCompletedSuccessfully).Result && i < 150; i++)
            Thread.Sleep(100);
    }

    public string Url { get; }

    public void Dispose() => _process.Kill();

    public (ConfigurationService Service, LicenseStore Store, GlobalAppSettings Settings) Create(string device)
    {
        var settings = new DynamicSettings()
            .Update("paths.dataDir", Directory.CreateTempSubdirectory().FullName)
            .Update("webClient.licenseServiceUrl", Url + "/license/")
            .Update("server.deviceName", device);
        var global = new GlobalAppSettings(new MemorySettingsSource(settings));
        var store = new LicenseStore(global);
        return (new ConfigurationService(global, store, store, new TestServerConnection(), new CloudLicenseService(global, store)), store, global);
    }
}
