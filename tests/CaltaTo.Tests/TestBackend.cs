using System;
using System.Net;
using System.Net.Sockets;
using Backend;
using CaltaTo.Utils.Http;

namespace CaltaTo.Tests
{
    internal static class TestBackend
    {
        /// <summary>A loopback port that is free now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Starts the backend stand-in on a free loopback port and points the program's requests at it.</summary>
        public static BackendServer Start(Action onAuthExpired = null)
        {
            int port = FreePort();
            var server = new BackendServer();
            server.Start(port);
            LiveHttpRequestUtil.UpdateGlobalInfo("token-1", "2001", "1001", $"http://127.0.0.1:{port}/", onAuthExpired ?? (() => { }));
            return server;
        }
    }
}
