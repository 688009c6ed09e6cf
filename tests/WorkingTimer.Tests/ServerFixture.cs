/*
 * Starts a server process for the "server" test collection and points the app at it. The
 * constructor picks a free loopback port, launches Server.dll for the test build's configuration
 * with that URL and a fresh data folder, and waits until the health endpoint answers. Only then
 * does it set the server URL environment variable. Outbox lists the files the server writes under
 * the data folder's outbox directory, and Dispose kills the process tree and removes the folder.
 * ServerCollection lets xUnit share one instance across every class in the collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using WorkingTimer.App;
using Xunit;

namespace WorkingTimer.Tests
{
    /// <summary>
    /// The replacement server on a free loopback port, with its data in a temporary folder; the
    /// app's settings point at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly string Url;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "wt-server-" + Guid.NewGuid().ToString("N"));
        readonly Process _server;

        public ServerFixture()
        {
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped right away so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";

            var output = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // The directory above the output folder names the build configuration
            // (bin/Debug/net10.0 gives Debug), so the server is taken from the same configuration.
            var configuration = Path.GetFileName(Path.GetDirectoryName(output));
            var dll = Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..", "..", "stubs", "Server", "bin", configuration, "net10.0", "Server.dll"));
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --data \"{DataFolder}\"")
            {
                RedirectStandardOutput = true, RedirectStandardError = true
            });
            // Output and error are read asynchronously and discarded, so a full redirected pipe
            // cannot block the server.
            _server.OutputDataReceived += (_, __) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            using var http = new HttpClient();
            // Polls /health; a failed connection is retried every 200 ms while i < 100, about 20
            // seconds. After that the exception escapes and the fixture fails.
            for (var i = 0; ; i++)
            {
                try { if (http.GetAsync(Url + "health").Result.IsSuccessStatusCode) break; }
                catch (AggregateException) when (i < 100) { Thread.Sleep(200); }
            }
            // Set only after the server answers, so the app instances the tests create read a live
            // URL.
            Environment.SetEnvironmentVariable(AppConfig.SERVER_URL_VARIABLE, Url);
        }

        /// <summary>
        /// Returns an empty array while the server has not yet created the outbox folder.
        /// </summary>
        public string[] Outbox() => Directory.Exists(Path.Combine(DataFolder, "outbox"))
            ? Directory.GetFiles(Path.Combine(DataFolder, "outbox")) : new string[0];

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, not just the dotnet host.
            _server.Kill(true);
            // Best effort: an IOException does not fail the run.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
