using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;
using ZLib;

namespace Tests
{
    public class ConnectionCareTests
    {
        [Fact]
        public void KeepAliveIsSentAndASilentPeerIsDropped()
        {
            int port;
            var server = Net.StartServer(out port);
            var atServer = new ConcurrentQueue<object>();
            server.DataRx += (id, o, rr) => { atServer.Enqueue(o); return null; };
            var relay = new Relay(port);
            var client = new Client(Net.Host, relay.Port);
            client.KeepConnectionAlive = true;
            client.KeepConnectionAlivePeriodSec = 1;
            var disconnected = new ManualResetEvent(false);
            client.ActionEvent += (id, a, t) => { if (a == TcpAction.Disconnected) disconnected.Set(); };
            try
            {
                Assert.True(client.ConnectSync());
                Assert.True(Net.WaitFor(() => relay.FromClient.OfType<ConnectionAliveObject>().Count() >= 2));
                Assert.Equal(1, relay.FromClient.OfType<ConnectionAliveObject>().First().KeepConnectionAlivePeriodSec);
                Assert.True(client.Connected);
                Assert.Empty(atServer);

                relay.Paused = true;
                Assert.True(disconnected.WaitOne(8000));
                Assert.True(Net.WaitFor(() => !client.Connected));
            }
            finally
            {
                relay.Dispose();
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void ClientReconnectsOnceTheServerIsBack()
        {
            int port;
            var server = Net.StartServer(out port);
            var client = new Client(Net.Host, port);
            client.AutoReconnect = true;
            client.SecondsBetweenReconnect = 1;
            int finalized = 0;
            client.ActionEvent += (id, a, t) => { if (a == TcpAction.ConnectionFinalized) Interlocked.Increment(ref finalized); };
            try
            {
                Assert.True(client.ConnectSync());
                server.Stop();
                Assert.True(Net.WaitFor(() => !client.Connected));
                Thread.Sleep(1500);
                server.Start();
                Assert.True(Net.WaitFor(() => client.Connected && finalized == 2, 10000));
                Assert.Equal("reply:again", client.SendSync("again"));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void ReconnectStopsAfterMaxReconnectAttempts()
        {
            int port;
            var server = Net.StartServer(out port);
            var client = new Client(Net.Host, port);
            client.AutoReconnect = true;
            client.SecondsBetweenReconnect = 1;
            client.MaxReconnectAttempts = 2;
            int attempts = 0;
            client.ActionEvent += (id, a, t) => { if (a == TcpAction.Reconnecting) Interlocked.Increment(ref attempts); };
            try
            {
                Assert.True(client.ConnectSync());
                server.Stop();
                Assert.True(Net.WaitFor(() => attempts == 2));
                Thread.Sleep(3000);
                server.Start();
                Thread.Sleep(3000);
                Assert.Equal(2, attempts);
                Assert.False(client.Connected);
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void SslClientExchangesMessagesWithSslServer()
        {
            string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZLib", "localhost.pfx");
            int port = Net.FreePort();
            var server = new SSLServer(port, new X509Certificate2(pfx, "test"));
            server.DataRx += (id, o, rr) => "secure:" + o;
            server.Start();
            var client = new SSLClient("localhost", port);
            client.UseSSL = true;
            client.IgnoreUntrustedRoot = true; // the test certificate is self-signed
            try
            {
                Assert.True(client.ConnectSync());
                Assert.IsType<SSLChannel>(client.GetChannel());
                Assert.IsType<SSLChannel>(server.GetClient(server.GetAllClientIDs()[0]));
                Assert.Equal("secure:hello", client.SendSync("hello"));
                Assert.Equal("secure:again", Net.Await(() => client.SendASync("again")));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        /// <summary>
        /// A default client refuses a certificate from an untrusted root, and gives up on a peer
        /// that never answers its handshake.
        /// </summary>
        [Fact]
        public void SslClientRefusesAnUntrustedRootAndGivesUpOnASilentPeer()
        {
            string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZLib", "localhost.pfx");
            int port = Net.FreePort();
            var server = new SSLServer(port, new X509Certificate2(pfx, "test"));
            server.Start();
            int plainPort;
            var plain = Net.StartServer(out plainPort);
            Func<int, bool> connect = p =>
            {
                var client = new SSLClient("localhost", p) { UseSSL = true, ConnectionTimeout = 1000 };
                try { return Net.Await(() => System.Threading.Tasks.Task.Run(() => client.ConnectSync()), 8000); }
                finally { client.Close(); }
            };
            try
            {
                Assert.False(connect(port));
                Assert.False(connect(plainPort));
            }
            finally
            {
                server.Stop();
                plain.Stop();
            }
        }
    }
}
