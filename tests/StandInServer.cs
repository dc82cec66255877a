/*
 * Runs the hospital server stub as a child dotnet process for the tests. It reserves a free
 * loopback port and starts the stub on it. It then waits until the port accepts connections and
 * points the static Host.HospitalServer at it. xUnit builds one instance for the "server"
 * collection and disposes it after that collection's tests, which kills the process. Tests run one
 * at a time because that static is shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PanaceaLib;
using PanaceaLib.Implementations.ServerCommunication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Panacea.Tests
{
    /// <summary>
    ///     Starts the hospital server stand-in (stubs/HospitalServer) on a free loopback port; paid mode is only
    ///     ever asked for here, by the tests.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;

        public StandInServer() : this(false)
        {
        }

        internal StandInServer(bool paid)
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so the child process
            // can bind that port instead.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            var dll = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../stubs/HospitalServer/bin/Debug/net10.0/HospitalServer.dll"));
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url}{(paid ? " --paid" : "")}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(dll)
            });
            // Polls until a TCP connect succeeds, sleeping 200 ms after each refused try, so up to
            // 100 × 200 ms = 20 s of sleeping in all.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            Host.HospitalServer = new ServerCommunicator(Url);
        }

        public string Url { get; }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
