using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace ZLib
{
    /// <summary>
    /// Server whose channels are SSLChannels: each accepted client authenticates the server with
    /// ServerCert before any object is exchanged.
    /// </summary>
    public class SSLServer : Server
    {
        public SSLServer(int port, X509Certificate serverCert) : base(port)
        {
            ServerCert = serverCert;
            SslProtocols = SslProtocols.Tls12;
        }

        public X509Certificate ServerCert { get; set; }
        public bool ClientCertificateRequired { get; set; }
        public SslProtocols SslProtocols { get; set; }
        public bool CheckCertificateRevocation { get; set; }

        protected override Channel CreateChannel(TcpClient ClientSocket)
        {
            return new SSLChannel(ClientSocket, this);
        }
    }
}
