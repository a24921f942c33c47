/*
 * Starts the server DLL once for the whole test run and hands out its loopback base URL. The Lazy
 * field runs Start only on the first read of Url, and every later read gets the same address.
 * Start picks a free port, finds the DLL from the test output folder, launches it with dotnet and
 * polls it until it answers. The child process is killed when the test process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace BrivoLin.Tests
{
    /// <summary>The stand-in server (stubs/Server), started once for the test run on a free loopback port.</summary>
    public static class StandInServer
    {
        /// <summary>
        /// Lazy defaults to thread-safe initialisation, so tests reading Url at the same time still
        /// start only one server process.
        /// </summary>
        static readonly Lazy<string> url = new Lazy<string>(Start);

        public static string Url => url.Value;

        static string Start()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped at once so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = $"http://127.0.0.1:{port}";

            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until it reaches the folder that holds
            // BrivoLin.sln.
            while (!File.Exists(Path.Combine(dir.FullName, "BrivoLin.sln")))
                dir = dir.Parent;
            // With a base directory such as .../bin/Debug/net10.0/, trimming the trailing
            // separator makes Parent the Debug folder, so the server DLL is taken from the same
            // build configuration as the tests.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var dll = Path.Combine(dir.FullName, "stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
            var process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {address}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Standard output is redirected and read with an empty handler, so the server's log
            // lines are drained and discarded.
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill();

            // Makes up to 200 tries, 100 ms apart (about 20 seconds), and returns as soon as
            // log.aspx gives a success status.
            using (var client = new HttpClient())
                for (var i = 0; i < 200; i++)
                {
                    try
                    {
                        client.GetAsync(address + "/appservice/log.aspx").Result.EnsureSuccessStatusCode();
                        return address;
                    }
                    catch (Exception) { Thread.Sleep(100); }
                }
            throw new InvalidOperationException("The stand-in server did not start: " + dll);
        }
    }
}
