/*
 * Client that picks plain or TLS transport per connection: CreateChannel builds an SSLChannel when
 * UseSSL is set, else a plain AsyncChannel, and copies ConnectionTimeout onto it. SSLChannel reads
 * the remaining properties during the handshake.
 */
using System.Net.Sockets;
using System.Security.Authentication;

namespace ZLib
{
    public class SSLClient : AsyncClient
    {
        private bool clientCertificateRequired;
        private bool checkCertificateRevocation;
        private SslProtocols sslProtocols;
        private bool ignoreUntrustedRoot;
        private bool useSsl;

        public SSLClient(string host, int port) : base(host, port)
        {
            // Defaults: TLS 1.2 only, untrusted roots rejected, and TLS off until UseSSL is set.
            sslProtocols = SslProtocols.Tls12;
            ignoreUntrustedRoot = false;
            useSsl = false;
        }


        public bool UseSSL
        {
            get { return useSsl; }
            set { useSsl = value; }
        }



        protected override Channel CreateChannel()
        {
            // UseSSL is read here, so changing it affects only channels created afterwards.
            Channel ch = (useSsl) ? new SSLChannel(this) : new AsyncChannel(this);
            ch.ConnectionTimeout = ConnectionTimeout;
            return ch;

        }


        public SslProtocols SslProtocols
        {
            get { return sslProtocols; }
            set { sslProtocols = value; }
        }



        public bool ClientCertificateRequired
        {
            get { return clientCertificateRequired; }
            set { clientCertificateRequired = value; }
        }

        public bool CheckCertificateRevocation
        {
            get { return checkCertificateRevocation; }
            set { checkCertificateRevocation = value; }
        }

        public bool IgnoreUntrustedRoot
        {
            get { return ignoreUntrustedRoot; }
            set { ignoreUntrustedRoot = value; }
        }
    }
}
