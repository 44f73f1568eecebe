using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ZLib;

namespace Tests
{
    /// <summary>
    /// Forwards one client connection to a server on loopback. Frames from the client are read
    /// whole, so a test can see each object, change it (Alter returns true when it did) or slow
    /// it, or send it twice (Repeat); Paused holds both directions.
    /// </summary>
    class Relay : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly int serverPort;
        TcpClient toClient, toServer;
        public readonly ConcurrentQueue<object> FromClient = new ConcurrentQueue<object>();
        public Func<ObjContainer, bool> Alter;
        public Func<ObjContainer, bool> Repeat;
        public volatile bool Paused;

        public Relay(int serverPort)
        {
            this.serverPort = serverPort;
            listener.Start();
            Start(() =>
            {
                toClient = listener.AcceptTcpClient();
                toServer = new TcpClient(Net.Host, serverPort);
                Start(() => Raw(toServer.GetStream(), toClient.GetStream()));
                Framed(toClient.GetStream(), toServer.GetStream());
            });
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        static void Start(Action a)
        {
            new Thread(() => { try { a(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        void Raw(Stream from, Stream to)
        {
            var buf = new byte[65536];
            int n;
            while ((n = from.Read(buf, 0, buf.Length)) > 0)
            {
                while (Paused) Thread.Sleep(20);
                to.Write(buf, 0, n);
            }
        }

        void Framed(Stream from, Stream to)
        {
            var head = new byte[4];
            while (ReadAll(from, head))
            {
                var body = new byte[BitConverter.ToInt32(head, 0)];
                ReadAll(from, body);
                var oc = (ObjContainer)BaseComm.DeSerializeToObject(body);
                FromClient.Enqueue(oc.Obj);
                if (Alter != null && Alter(oc)) body = BaseComm.SerilizeObject(oc);
                while (Paused) Thread.Sleep(20);
                for (int i = Repeat != null && Repeat(oc) ? 2 : 1; i > 0; i--)
                {
                    to.Write(BitConverter.GetBytes(body.Length), 0, 4);
                    to.Write(body, 0, body.Length);
                }
            }
        }

        static bool ReadAll(Stream s, byte[] buf)
        {
            for (int got = 0, n; got < buf.Length; got += n)
                if ((n = s.Read(buf, got, buf.Length - got)) <= 0) return false;
            return true;
        }

        public void Dispose()
        {
            listener.Stop();
            if (toClient != null) toClient.Close();
            if (toServer != null) toServer.Close();
        }
    }
}
