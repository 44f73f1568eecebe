using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ZLib;

namespace Tests
{
    /// <summary>
    /// The processor time this process uses while the test thread sleeps ms milliseconds.
    /// </summary>
    static class Cpu
    {
        public static TimeSpan UsedWhileSleeping(int ms)
        {
            var before = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(ms);
            return System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - before;
        }
    }

    /// <summary>
    /// Loopback ports and bounded waits for the network tests.
    /// </summary>
    static class Net
    {
        public const string Host = "127.0.0.1";

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Polls cond every 20 ms until it holds or ms milliseconds pass.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!cond())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs an awaitable on the thread pool, away from any WinForms context of the test
        /// thread, and waits for it at most ms milliseconds.
        /// </summary>
        public static T Await<T>(Func<Task<T>> f, int ms = 15000)
        {
            var t = Task.Run(f);
            if (!t.Wait(ms)) throw new TimeoutException();
            return t.Result;
        }

        /// <summary>
        /// A started server on a free loopback port whose DataRx answers "reply:" + the object.
        /// </summary>
        public static Server StartServer(out int port)
        {
            port = FreePort();
            var server = new Server(port);
            server.DataRx += (id, o, rr) => "reply:" + o;
            server.Start();
            return server;
        }

        /// <summary>
        /// Closes the clients, waits until the server has let them go, then stops the server.
        /// </summary>
        public static void Shutdown(Server server, params Client[] clients)
        {
            foreach (var c in clients) c.Close();
            WaitFor(() => { try { return server.GetAllClientIDs().Length == 0; } catch (Exception) { return false; } });
            server.Stop();
        }

        public static Client Connect(int port)
        {
            var client = new Client(Host, port);
            if (!client.ConnectSync()) throw new Exception("no connection");
            return client;
        }
    }
}
