using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace KBiDocumBD.Tests
{
    /// <summary>
    /// Builds the stand-in server (stubs/KBiDocumServer), runs it under mono on 127.0.0.1 and a
    /// free port, and stops it at the end. Restart starts a new server, with a new database, on the
    /// same port.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Host = "127.0.0.1";
        public readonly string Port;
        readonly string dir;
        Process server;

        public ServerFixture()
        {
            dir = AppContext.BaseDirectory;
            // Walks up one directory at a time from the test output folder until it finds the
            // folder that holds build.sh.
            while (!File.Exists(Path.Combine(dir, "stubs", "KBiDocumServer", "build.sh")))
                dir = Path.GetDirectoryName(dir);
            dir = Path.Combine(dir, "stubs", "KBiDocumServer");
            var build = Run("bash", "build.sh");
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);
            // Port 0 lets the system choose a free port; the listener is stopped again so that the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        Process Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        void Start()
        {
            server = Run("mono", $"bin/KBiDocumServer.exe {Host} {Port}");
            // ReadLine blocks until the server prints its banner, which comes only after
            // host.Open, so no test connects too early.
            Assert.StartsWith("KBiDocumServer listening", server.StandardOutput.ReadLine());
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            server.Kill();
            // Waits for the process to exit so that the port is free before Restart starts the
            // next server.
            server.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
