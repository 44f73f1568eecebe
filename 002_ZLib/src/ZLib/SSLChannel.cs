/*
 * Wraps a connected TCP socket in an SslStream and runs the TLS handshake asynchronously, blocking
 * the connecting thread on an event until the handshake callback signals or ConnectionTimeout
 * passes. The server side takes its certificate and protocol settings from the owning SSLServer,
 * the client side from SSLClient, and only the client side installs the certificate validation
 * callback. After the handshake callback signals, it starts the first read, so ReadCallback
 * carries the data path from then on.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

namespace ZLib
{
	public class SSLChannel : AsyncChannel
	{
		/// <summary>
		/// Signalled by OnAuthenticated whether the handshake succeeded or failed; auto-reset, so
		/// each signal releases one wait.
		/// </summary>
		AutoResetEvent authenticated;

		public SSLChannel(BaseComm parent) : base(parent) 
		{
			authenticated = new AutoResetEvent(false);
		}

		public SSLChannel(TcpClient ClientSocket, BaseComm parent) : base(ClientSocket,parent) 
		{
			authenticated = new AutoResetEvent(false);
		}

		protected override void PrepareSystemAfterConnection()
		{
			RemoteCertificateValidationCallback validationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
			AsyncCallback authCallback = new AsyncCallback(OnAuthenticated);
			// False: disposing the SslStream also closes the underlying network stream.
			bool leaveOpen = false;

			NetworkStream nt = ClientSocket.GetStream();
			if (IsServer)
			{
				SSLServer server = _parent as SSLServer;
				_NetworkStream = new SslStream(nt, leaveOpen);
				(_NetworkStream as SslStream).BeginAuthenticateAsServer(server.ServerCert, server.ClientCertificateRequired, server.SslProtocols, server.CheckCertificateRevocation, authCallback, _NetworkStream);
			}
			else
			{
				_NetworkStream = new SslStream(nt, leaveOpen, validationCallback);
				SSLClient cl = _parent as SSLClient;
				(_NetworkStream as SslStream).BeginAuthenticateAsClient(cl.Host, null, cl.SslProtocols, cl.CheckCertificateRevocation, authCallback, _NetworkStream);
			}
			// A peer that never finishes the handshake is dropped after ConnectionTimeout.
			if (!authenticated.WaitOne(ConnectionTimeout, false))
			{
				if (IsServer) Close();
				throw new TimeoutException();
			}
		}
		bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
		{
			// Problems other than chain errors, such as a name mismatch or no certificate, reject
			// the certificate outright; chain errors are judged per status entry below.
			bool trusted = (policyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None;
			if ((policyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{

				foreach (X509ChainStatus s in chain.ChainStatus)
				{

					// Only the client side judges chain entries: an untrusted root passes when
					// IgnoreUntrustedRoot is set, and any other status besides NoError rejects.
					if (!IsServer)
					{
						SSLClient sslc = _parent as SSLClient;

						if (s.Status == X509ChainStatusFlags.UntrustedRoot)
						{
							if (!sslc.IgnoreUntrustedRoot)
							{
								Add_SyncMessage(-1, TcpAction.ClientSSLValidateSertificate, StringLookup.Messages.GetString(10424));
								Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10506));
								// Closed on the next timer tick: disposing the stream inside its own
								// handshake callback crashes the TLS layer.
								KillChannelAfter(0);
								trusted = false;
							}
						}
						else if (s.Status != X509ChainStatusFlags.NoError)
						{
							trusted = false;
						}
					}
				}
			}
			return trusted;
		}


		void OnAuthenticated(System.IAsyncResult result)
		{
			SslStream sslStream = null;
			try
			{
				sslStream = (SslStream)_NetworkStream;

				if (IsServer)
					sslStream.EndAuthenticateAsServer(result);
				else
					sslStream.EndAuthenticateAsClient(result);

			}
			catch (ObjectDisposedException)
			{
			}

			catch (Exception ex)
			{
				if (sslStream != null)
				{
					sslStream.Dispose();
					sslStream = null;
					Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10588) + ex.Message);
				}
			}
			// Set after both catch blocks so the waiting PrepareSystemAfterConnection wakes even
			// when authentication threw.
			authenticated.Set();
			// After a failed handshake the stream is already disposed, so BeginRead throws
			// ObjectDisposedException, which is ignored.
			try
			{
				(_NetworkStream as SslStream).BeginRead(_DataBuffer, 0, _DataBuffer.Length, new AsyncCallback(ReadCallback), _DataBuffer);
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception ex)
			{
				Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10654) + ex.Message);
			}

		}
	}
}
