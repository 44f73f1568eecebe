using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZLib;

namespace Example
{
    /// <summary>
    /// Starts a Server on a loopback port, connects a Client, sends one object with SendSync and
    /// prints the reply and the messages both sides reported, then closes both.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : FreePort();

            var server = new Server(port);
            server.ActionEvent += (id, action, text) => Print("server action: " + action);
            server.DiagnosticEvent += m => Print("server diagnostic: " + m);
            server.DataRx += (id, obj, responseRequired) => "server got " + obj;
            server.Start();

            var client = new Client("127.0.0.1", port);
            client.ActionEvent += (id, action, text) => Print("client action: " + action);
            client.DiagnosticEvent += m => Print("client diagnostic: " + m);

            Print("connected: " + client.ConnectSync());
            Print("reply: " + client.SendSync("hello"));

            client.Close();
            Thread.Sleep(500);
            server.Stop();
            Thread.Sleep(300);
        }

        static readonly object printLock = new object();

        static void Print(string line)
        {
            lock (printLock) Console.WriteLine(line);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
