// Test helper shared by the test projects: the gateway stand-in (Gateway.dll in the test output)
// started on a free loopback port with its shipped sample data.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DGC.Tests.Shared
{
    public sealed class GatewayProcess : IDisposable
    {
        readonly Process _process;

        public GatewayProcess()
        {
            var port = FreePort();
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Gateway.dll")}\" {port}") { RedirectStandardOutput = true });
            while (_process.StandardOutput.ReadLine() is string line && !line.StartsWith("Gateway listening")) { }
            Address = $"http://localhost:{port}/";
        }

        public string Address { get; }

        /// <summary>A loopback port nothing listens on (until someone takes it).</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill(true);
            _process.Dispose();
        }
    }
}
