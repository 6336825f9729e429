using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests.Client;

/// <summary>The stand-in server on a free port.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public StandInServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}/";
        // tests/bin/<configuration>/<tfm>/ → stubs/Server/bin/<configuration>/<tfm>/
        var tfm = new DirectoryInfo(AppContext.BaseDirectory);
        var server = Path.Combine(tfm.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "Server");
        _process = Process.Start("dotnet", [Path.Combine(server, "bin", tfm.Parent.Name, tfm.Name, "Server.dll"), $"{port}", Path.Combine(server, "seed.json")]);
        using var http = new HttpClient();
        for (var i = 0; ; i++)
        {
            try
            {
                http.GetAsync(Url).Wait();
                return;
            }
            catch (AggregateException) when (i < 100)
            {
                Thread.Sleep(200);
            }
        }
    }

    public string Url { get; }

    public void Dispose() => _process.Kill();
}
