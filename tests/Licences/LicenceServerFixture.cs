using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Splash.Tests
{
    // Starts the licence server stand-in on a free loopback port and points Server.TechURL at it
    public sealed class LicenceServerFixture : IDisposable
    {
        private readonly Process m_Server;
        private readonly string m_OldURL;
        private readonly string m_URL;

        public LicenceServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            m_Server = Process.Start(start);
            m_Server.StandardOutput.ReadLine(); // "Listening on ..." once it is ready
            // the server writes a line for each request: keep reading, so that it never waits for room to write
            new System.Threading.Thread(() =>
            {
                while (m_Server.StandardOutput.ReadLine() != null)
                { }
            }) { IsBackground = true }.Start();

            m_OldURL = Environment.GetEnvironmentVariable("SPLASH_TECHURL");
            m_URL = "http://127.0.0.1:" + port + "/";
            Environment.SetEnvironmentVariable("SPLASH_TECHURL", m_URL);
        }

        public void Dispose()
        {
            // another fixture (of tests running alongside) may have pointed the setting at its own server since
            if (Environment.GetEnvironmentVariable("SPLASH_TECHURL") == m_URL)
                Environment.SetEnvironmentVariable("SPLASH_TECHURL", m_OldURL);
            m_Server.Kill();
            m_Server.Dispose();
        }
    }
}
