using System.Collections.Concurrent;
using System.Linq;
using Xunit;
using ZLib;

namespace Tests
{
    public class ServerClientTests
    {
        [Fact]
        public void ClientConnectsSyncToLoopbackServer()
        {
            int port = Net.FreePort();
            var server = new Server(port);
            var actions = new ConcurrentQueue<TcpAction>();
            server.ActionEvent += (id, a, t) => actions.Enqueue(a);
            server.Start();
            var client = new Client(Net.Host, port);
            try
            {
                Assert.True(server.Started);
                Assert.True(client.ConnectSync());
                Assert.True(client.Connected);
                Assert.True(Net.WaitFor(() => server.GetAllClientIDs().Length == 1));
                Assert.Contains(TcpAction.ServerStarted, actions);
                Assert.True(Net.WaitFor(() => actions.Contains(TcpAction.ClientAdded)));
            }
            finally
            {
                client.Close();
                server.Stop();
            }
        }
    }
}
