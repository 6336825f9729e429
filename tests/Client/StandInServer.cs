/*
 * Runs the Server build under stubs/Server as a separate dotnet process on a free loopback port,
 * and waits until it answers HTTP; it is used as an xUnit class fixture. seed.json is passed
 * through the edit function and written to a temporary file. That file's path is given to the
 * process along with the port. Dispose kills the process.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests.Client;

/// <summary>The stand-in server on a free port.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public StandInServer() : this(seed => seed)
    {
    }

    /// <summary>One of its own, seeded from seed.json as the edit leaves it.</summary>
    internal StandInServer(Func<string, string> edit)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Binding to port 0 lets the operating system pick a free port. The listener is stopped at
        // once so the server process can bind that port.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}/";
        // tests/bin/<configuration>/<tfm>/ → stubs/Server/bin/<configuration>/<tfm>/
        var tfm = new DirectoryInfo(AppContext.BaseDirectory);
        var server = Path.Combine(tfm.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "Server");
        var seed = Path.GetTempFileName();
        File.WriteAllText(seed, edit(File.ReadAllText(Path.Combine(server, "seed.json"))));
        _process = Process.Start("dotnet", [Path.Combine(server, "bin", tfm.Parent.Name, tfm.Name, "Server.dll"), $"{port}", seed]);
        using var http = new HttpClient();
        // Polls up to 101 times, 200 ms apart, which is about 20 seconds. Any HTTP response counts
        // as ready, because GetAsync only fails when it cannot connect. After the last try the
        // AggregateException leaves the constructor.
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
