using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace OBRORIO.Tests
{
    /// <summary>
    /// Starts the API stand-in on a free loopback port and points the program at it through
    /// OBRORIO_API_URL, before any ZentarioAPI is created in this process.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The port is found once per fixture and reused by every restart, so Url stays the same as
        /// the value given in OBRORIO_API_URL.
        /// </summary>
        public readonly int Port = FreePort();
        public string Url => "http://127.0.0.1:" + Port;
        private Process _process;

        public ApiServer()
        {
            Environment.SetEnvironmentVariable("OBRORIO_API_URL", Url);
            Start();
        }

        public void Start()
        {
            var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            var dll = Path.Combine(Root, "stubs/ZentarioServer/bin", config, "net10.0/ZentarioServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            });
            // Both redirected streams are read, so the child process never stalls on a full pipe.
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Polls every 100 ms, for up to 30 s, until the port accepts a TCP connection.
            for (var wait = Stopwatch.StartNew(); wait.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(100))
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; } catch (SocketException) { }
            }
            throw new InvalidOperationException("API stand-in did not start");
        }

        public void Stop()
        {
            // Kills the whole process tree and waits, so a following Start does not overlap the
            // old server.
            _process.Kill(true);
            _process.WaitForExit();
        }

        /// <summary>Sets the billing stand-in to pay or to answer unpaid.</summary>
        public void SetBilling(bool pay)
        {
            using var http = new HttpClient();
            http.PostAsync(Url + "/stub/billing?pay=" + (pay ? "true" : "false"), null).Result.EnsureSuccessStatusCode();
        }

        public void Dispose() => Stop();

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "OBRORIO.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>
    /// Creates one ApiServer for all classes in the "api" collection and disposes it after the last
    /// of them.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiServer>
    {
    }
}
