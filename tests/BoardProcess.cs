using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace TELVATIX.Tests
{
    /// <summary>The board stand-in, started for a test on a free loopback port.</summary>
    internal sealed class BoardProcess : IDisposable
    {
        private readonly Process process;

        internal int Port { get; }

        internal BoardProcess(string arguments = "")
        {
            Port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TELVATIX.Board.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // The board says "ready" once it listens; what it prints after is read and dropped.
            var ready = new System.Threading.ManualResetEvent(false);
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == "ready")
                {
                    ready.Set();
                }
            };
            process.BeginOutputReadLine();
            if (!ready.WaitOne(20000))
            {
                throw new TimeoutException("the board stand-in did not start");
            }
        }

        /// <summary>A line on the board's standard input, as a person would type it.</summary>
        internal void Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        private static int FreePort()
        {
            var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            socket.Close();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
        }
    }
}
