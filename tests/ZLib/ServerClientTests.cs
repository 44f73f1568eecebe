using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using ZLib;

namespace Tests
{
    public class ServerClientTests
    {
        [Fact]
        public void ServerStartsListsClosesAndStops()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            var actions = new ConcurrentQueue<TcpAction>();
            var diagnostics = new ConcurrentQueue<MessContainer>();
            server.ActionEvent += (id, a, t) => actions.Enqueue(a);
            server.DiagnosticEvent += m => diagnostics.Enqueue(m);
            server.Start();
            var client = new Client(Net.Host, port);
            try
            {
                Assert.True(server.Started);
                Assert.True(client.ConnectSync());
                Assert.True(client.Connected);
                Assert.True(Net.WaitFor(() => server.GetAllClientIDs().Length == 1));
                int id = server.GetAllClientIDs()[0];
                Assert.Equal(id, server.GetClient(id).ClientID);
                Assert.True(Net.WaitFor(() => actions.Contains(TcpAction.ClientAdded)));

                server.CloseConnection(id);
                Assert.True(Net.WaitFor(() => actions.Contains(TcpAction.Removed)));
                Assert.Empty(server.GetAllClientIDs());
                Assert.True(Net.WaitFor(() => !client.Connected));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
            Assert.False(server.Started);
            Assert.Contains(TcpAction.ServerStarted, actions);
            Assert.True(Net.WaitFor(() => actions.Contains(TcpAction.ServerStopped)));
            Assert.True(Net.WaitFor(() => diagnostics.Any(m => m._MessClass == MessageLevel.Info)));
        }

        [Fact]
        public void ClientConnectsInBackgroundAndAsync_CloseRemovesIt()
        {
            int port;
            var server = Net.StartServer(out port);
            var removed = new ConcurrentQueue<int>();
            server.ActionEvent += (id, a, t) => { if (a == TcpAction.Removed) removed.Enqueue(id); };
            var background = new Client(Net.Host, port);
            var finalized = new ManualResetEvent(false);
            background.ActionEvent += (id, a, t) => { if (a == TcpAction.ConnectionFinalized) finalized.Set(); };
            var async = new AsyncClient(Net.Host, port);
            try
            {
                background.Connect();
                Assert.True(finalized.WaitOne(10000));
                Assert.True(background.Connected);
                Assert.True(Net.Await(() => async.ConnectASync()));
                Assert.True(async.Connected);
                Assert.True(Net.WaitFor(() => server.GetAllClientIDs().Length == 2));

                // connecting again closes the old connection, and Close ends its sending thread
                var old = background.GetChannel();
                var sending = (Thread)typeof(RawChannel).GetField("_SendingThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(old);
                Assert.True(background.ConnectSync());
                Assert.True(Net.WaitFor(() => removed.Count == 1 && server.GetAllClientIDs().Length == 2));
                Assert.True(sending.Join(2000));

                background.Close();
                Assert.False(background.Connected);
                Assert.True(Net.WaitFor(() => removed.Count == 2 && server.GetAllClientIDs().Length == 1));
            }
            finally
            {
                Net.Shutdown(server, async);
            }
        }

        [Fact]
        public void LoginAcceptsGoodCredentialsAndRefusesWrongOnes()
        {
            int port;
            var server = Net.StartServer(out port);
            server.UsePasswordForClients = true;
            server.LoginEvent += (user, pass) => "ann".Equals(user) && "secret".Equals(pass);
            var good = new Client(Net.Host, port);
            var bad = new Client(Net.Host, port);
            var badActions = new ConcurrentQueue<TcpAction>();
            bad.ActionEvent += (id, a, t) => badActions.Enqueue(a);
            try
            {
                good.SetCredentials("ann", "secret");
                Assert.True(good.ConnectSync());
                Assert.Equal("reply:1", good.SendSync(1));

                bad.SetCredentials("ann", "guess");
                Assert.False(bad.ConnectSync());
                Assert.False(bad.Connected);
                Assert.True(Net.WaitFor(() => badActions.Contains(TcpAction.LoginFailed)));
                Assert.DoesNotContain(TcpAction.ConnectionFinalized, badActions);
            }
            finally
            {
                Net.Shutdown(server, good, bad);
            }
        }

        [Fact]
        public void PeerThatHasNotLoggedInReachesNeitherDataRxNorRpc()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            server.UsePasswordForClients = true;
            server.LoginEvent += (user, pass) => "ann".Equals(user) && "secret".Equals(pass);
            var atServer = new ConcurrentQueue<object>();
            server.DataRx += (id, o, rr) => { atServer.Enqueue(o); return null; };
            server.Start();
            var client = new Client(Net.Host, port);
            try
            {
                var call = new RpcObject { ClassName = typeof(LoginGuarded).AssemblyQualifiedName, MethodName = "Touch", Args = new object[0] };
                using (var socket = new TcpClient(Net.Host, port))
                {
                    var stream = socket.GetStream();
                    foreach (var o in new object[] { call, "before login", new ConnRequestObject { User = "ann", Password = "guess" }, call, "after a wrong login" })
                    {
                        byte[] frame = Frame(o);
                        stream.Write(frame, 0, frame.Length);
                    }
                    Thread.Sleep(500);
                }
                Assert.Equal(0, LoginGuarded.Calls);
                Assert.Empty(atServer);

                client.SetCredentials("ann", "secret");
                Assert.True(client.ConnectSync());
                Assert.Equal(1, ((LoginGuarded)client.CreateProxy(typeof(LoginGuarded))).Touch());
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void ObjectsTravelBothWays()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            var atServer = new ConcurrentQueue<object>();
            server.DataRx += (id, o, rr) => { atServer.Enqueue(o); return rr ? (object)((int)o * 2) : null; };
            server.Start();
            var client = Net.Connect(port);
            var atClient = new ConcurrentQueue<object>();
            client.DataRx += (id, o, rr) => { atClient.Enqueue(o); return "client got " + o; };
            try
            {
                client.Send(5);
                Assert.True(Net.WaitFor(() => atServer.Contains(5)));
                Assert.Equal(42, client.SendSync(21));

                int id = server.GetAllClientIDs()[0];
                server.Send(id, "to one");
                server.Send("to all");
                Assert.True(Net.WaitFor(() => atClient.Contains("to one") && atClient.Contains("to all")));
                Assert.Equal("client got ask", server.SendSync(id, "ask"));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void AsyncClientAwaitsTheReply()
        {
            int port;
            var server = Net.StartServer(out port);
            var client = new AsyncClient(Net.Host, port);
            try
            {
                Assert.True(Net.Await(() => client.ConnectASync()));
                Assert.Equal("reply:question", Net.Await(() => client.SendASync("question")));

                // Concurrent calls share one reply signal; each still gets its own reply.
                client.GetChannel().SyncTimeout = 2000;
                for (int round = 0; round < 10; round++)
                {
                    var calls = Enumerable.Range(0, 3).Select(i => Task.Run(() => client.SendASync("q" + i))).ToArray();
                    Assert.True(Task.WaitAll(calls, 15000));
                    for (int i = 0; i < 3; i++) Assert.Equal("reply:q" + i, calls[i].Result);
                }
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        /// <summary>
        /// While the server's receive thread is busy with "slow", the request waits there and the
        /// server sends unrelated objects: they neither answer the request nor extend its wait.
        /// </summary>
        [Fact]
        public void OnlyTheRequestsOwnReplyEndsTheWait()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            server.DataRx += (id, o, rr) => { if ("slow".Equals(o)) Thread.Sleep(1500); return "reply:" + o; };
            server.Start();
            var client = new AsyncClient(Net.Host, port);
            try
            {
                Assert.True(client.ConnectSync());
                int id = server.GetAllClientIDs()[0];
                Action noise = () => Task.Run(() => { for (int i = 0; i < 12; i++) { Thread.Sleep(100); server.Send(id, "noise"); } });
                client.Send("slow");
                noise();
                Assert.Equal("reply:ask", client.SendSync("ask"));

                client.GetChannel().SyncTimeout = 500;
                client.Send("slow");
                noise();
                var start = DateTime.Now;
                Assert.Null(Net.Await(() => client.SendASync("late")));
                Assert.True((DateTime.Now - start).TotalMilliseconds < 1200);
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void RequestUnansweredWithinSyncTimeoutGivesNull()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            server.DataRx += (id, o, rr) => { Thread.Sleep(1500); return "late"; };
            server.Start();
            var client = new AsyncClient(Net.Host, port);
            try
            {
                Assert.True(client.ConnectSync());
                client.GetChannel().SyncTimeout = 500;
                Assert.Null(client.SendSync("sync"));
                Assert.Null(Net.Await(() => client.SendASync("async")));
            }
            finally
            {
                Net.Shutdown(server, client);
            }
        }

        [Fact]
        public void ServerKeepsObjectsPerClient()
        {
            int port;
            var server = Net.StartServer(out port);
            var a = Net.Connect(port);
            var b = Net.Connect(port);
            try
            {
                Assert.True(Net.WaitFor(() => server.GetAllClientIDs().Length == 2));
                int[] ids = server.GetAllClientIDs();
                server.Put(ids[0], "name", "first");
                server.Put(ids[1], "name", "second");
                server.Put(ids[0], "name", "first again");
                Assert.Equal("first again", server.Get(ids[0], "name"));
                Assert.Equal("second", server.Get(ids[1], "name"));
                Assert.Null(server.Get(ids[1], "unknown"));
            }
            finally
            {
                Net.Shutdown(server, a, b);
            }
        }

        /// <summary>
        /// A raw socket writes two frames in one go and a third in two pieces; the server must
        /// see all three objects in order.
        /// </summary>
        [Fact]
        public void FramesTogetherOrInPiecesAllArrive()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            var atServer = new ConcurrentQueue<object>();
            server.DataRx += (id, o, rr) => { atServer.Enqueue(o); return null; };
            server.Start();
            var socket = new TcpClient(Net.Host, port);
            try
            {
                var stream = socket.GetStream();
                byte[] hello = Frame(new ConnRequestObject());
                byte[] both = Frame("a").Concat(Frame("b")).ToArray();
                byte[] third = Frame("c");
                stream.Write(hello, 0, hello.Length);
                stream.Write(both, 0, both.Length);
                stream.Write(third, 0, 7);
                Thread.Sleep(200);
                stream.Write(third, 7, third.Length - 7);
                Assert.True(Net.WaitFor(() => atServer.Count == 3));
                Assert.Equal(new object[] { "a", "b", "c" }, atServer.ToArray());
            }
            finally
            {
                socket.Close();
                server.Stop();
            }
        }

        static byte[] Frame(object obj)
        {
            byte[] body = BaseComm.SerilizeObject(new ObjContainer() { Obj = obj });
            return BitConverter.GetBytes(body.Length).Concat(body).ToArray();
        }
    }
}
