using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests.Client;

/// <summary>The stand-in server on a free port, for the tests of one class.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public StandInServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // tests/bin/<Configuration>/<tfm>/ → stubs/Server/bin/<Configuration>/<tfm>/
        var tfm = new DirectoryInfo(AppContext.BaseDirectory);
        var root = tfm.Parent!.Parent!.Parent!.Parent!.FullName;
        var dll = Path.Combine(root, "stubs", "Server", "bin", tfm.Parent.Name, tfm.Name, "Server.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, Port.ToString(), Path.Combine(root, "stubs", "Server", "seed.json") } })!;
        using var http = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                http.GetAsync(Url + "version/latest?application=x").Wait();
                return;
            }
            catch (AggregateException)
            {
                Thread.Sleep(200);
            }
        }
        throw new TimeoutException("The stand-in server did not start.");
    }

    public int Port { get; }

    public string Url => $"http://127.0.0.1:{Port}/";

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}
