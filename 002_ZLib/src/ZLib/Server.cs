/*
 * Accepts TCP clients on a port, wraps each in a Channel stored in a dictionary keyed by ClientID,
 * and routes sends, named values and file transfers to a channel by that ID. Start must run before
 * Stop, because Stop uses the listener that Start creates. Each accept callback rearms the next
 * accept, so one BeginAcceptTcpClient chain serves all clients until the listener stops. A static
 * license object shared by every instance is checked on each accept, while login checks and file
 * progress go to the subscribed events.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Collections.Generic;

namespace ZLib
{
	public class Server : BaseComm
	{
		
		TcpListener listener;
		int Port = Config.PORT_NUM;
		Loging loginHandler;
		ServerFileData fileInfoHandler;
		/// <summary>
		/// Custom accessors combine delegates into a private field so ValidateLogin can detect that
		/// nobody subscribed.
		/// </summary>
		public event Loging LoginEvent
		{
			add
			{
				loginHandler = (Loging)Delegate.Combine(loginHandler, value);
			}
			remove
			{
				loginHandler = (Loging)Delegate.Remove(loginHandler, value);
			}
		}

		public event ServerFileData FileInfo
		{
			add
			{
				fileInfoHandler = (ServerFileData)Delegate.Combine(fileInfoHandler, value);
			}
			remove
			{
				fileInfoHandler = (ServerFileData)Delegate.Remove(fileInfoHandler, value);
			}
		}




		/// <summary>
		/// The lookup methods below lock on this dictionary itself while reading or adding entries.
		/// </summary>
		internal Dictionary<int, Channel> clients = new Dictionary<int, Channel>();
		
		/// <summary>
		/// Static, so every Server instance shares one license and each constructor adds another
		/// Expired handler to it.
		/// </summary>
		internal static LicenseNotice.LicenseMessage license = new LicenseNotice.LicenseMessage(StringLookup.Messages.GetString(10390));

		public Server() : this(Config.PORT_NUM)
		{

		}
		
	
		public Server(int port)
		{
			Port = port;
			license.StartReminders();
			license.Expired += ON_Elapsed;
		}

		void ON_Elapsed()
		{
			AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(9584));
		}
		
		
		/// <summary>
		/// Needs Start to have run; otherwise listener is null and Stop throws
		/// NullReferenceException.
		/// </summary>
		public void Stop()
		{
			CloseAllClients();
			listener.Stop();
			AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(9636));
			AddSyncMessage(-1, TcpAction.ServerStopped, StringLookup.Messages.GetString(9666));
			_Started = false;
		}


		public void SendFile(int ClientID, string filepath)
		{
			StreamContainer bf = new StreamContainer(filepath);
			Channel ch = GetClient(ClientID);
			ch.SendStream(bf);
		}


		internal override void OnFileTransferProgress(TransferAction act,int ClientID, FileTransferStatus stat, int Percent, string FileName, TimeSpan TimeLeft)
		{
			if (fileInfoHandler == null)
				return;
			fileInfoHandler(act, ClientID, stat, Percent, FileName, TimeLeft);
		}
		/// <summary>
		/// With no LoginEvent subscriber every login is rejected and an error is logged.
		/// </summary>
		internal bool ValidateLogin(object user, object password)
		{
			if (loginHandler == null)
			{
				AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(9698));
				return false;
			}
			return loginHandler(user, password);
		}
		
		bool usePassword = false;
		public bool UsePasswordForClients
		{
			get { return usePassword; }
			set { usePassword = value; }
		}
		bool _Started;
		
		public bool Started
		{
			get { return _Started; }
		}
		public void CloseConnection(int ClientID)
		{
			try
			{
				GetClient(ClientID).Close();
			}
			catch (Exception e) { AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(9742) + e.Message); }
		}


		/// <summary>
		/// Throws KeyNotFoundException for an unknown ID; CloseConnection, SendSync and Send catch
		/// it and log, while Put, Get and SendFile let it propagate.
		/// </summary>
		public Channel GetClient(int ClientID)
		{
			Channel ch;
			lock (clients) ch = clients[ClientID];
			return ch;
		}


		public Channel[] GetAllClients()
		{
			List<Channel> chs;
			// Copied under the lock so callers can iterate and close channels without holding it.
			lock (clients) chs = new List<Channel>(clients.Values);
			return chs.ToArray();
		}


		public void CloseAllClients()
		{
			Channel[] channels = GetAllClients();
			for (int i = 0; i < channels.Length; i++)
			{
				Channel ch = channels[i];
				ch.Close();
			}
		}


		public int[] GetAllClientIDs()
		{
			int[] ids;
			lock (clients) ids = clients.Values.Select(ch => ch.ClientID).ToArray();
			return ids;
		}


		public virtual void Start(int port)
		{
			
			try
			{
				Port = port;
				// IPAddress.Any listens on every local interface; any failure here is logged and
				// leaves _Started unchanged.
				listener = new TcpListener(IPAddress.Any, port);

				listener.Start();
				listener.BeginAcceptTcpClient(new AsyncCallback(OnClientAccepted), listener);
				AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(9796) + Port.ToString());
				AddSyncMessage(-1, TcpAction.ServerStarted, StringLookup.Messages.GetString(9864));
				_Started = true;
			}
			catch (Exception e)
			{
				AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(9896) + e.Message);
			}
		}


		public virtual void Start()
		{
			Start(Port);
		}








		public void Put(int ClientID, string Name, Object obj)
		{
			Channel ch = GetClient(ClientID);
			ch.Put(Name, obj);
		}
		public object Get(int ClientID, string Name)
		{
			return GetClient(ClientID).Get(Name);
		}


		protected override Channel CreateChannel(TcpClient ClientSocket)
		{
			return new Channel(ClientSocket, this);
		}

		public static void ShowLicense()
		{
			license.ShowDiagnostics();
		}

		public static void LoadLicense(string filepath)
		{
			license.LoadConfigXml(filepath);
		}
		public static void LoadLicense(byte[] barr)
		{
			license.LoadConfigBytes(barr);
		}


		void OnClientAccepted(IAsyncResult result)
		{
			TcpClient client;
			// Stop disposes the listener while an accept is pending, so the resulting
			// ObjectDisposedException is ignored below.
			try
			{
				// On an expired license the callback returns before EndAcceptTcpClient and before
				// rearming, so no further clients are accepted.
				bool expired = license.HasExpired();
				if (expired)
				{
					AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(9930));
					return;
				}
				TcpListener tcpListener = (TcpListener)result.AsyncState;
				client = tcpListener.EndAcceptTcpClient(result);
				// 65536-byte buffers both ways; the receive timeout copies the send timeout taken
				// from Config.
				client.ReceiveBufferSize = 65536;
				client.SendTimeout = Config.SEND_TIMEOUT;
				client.ReceiveTimeout = client.SendTimeout;
				client.SendBufferSize = 65536;
				// Rearmed before this client is set up so work on it does not delay the next
				// accept.
				tcpListener.BeginAcceptTcpClient(new AsyncCallback(OnClientAccepted), tcpListener);

				if (client != null)
				{
					Channel ch = CreateChannel(client);

					lock (clients)
					if (!clients.ContainsKey(ch.ClientID))
					{
						clients.Add(ch.ClientID, ch);
					}

					// Objects received on this channel are handed to the server's ReceiveObject.
					ch.ObjRx = new ObjectReceiveDelegate(this.ReceiveObject);

					ch.AfterSocketConnected();


					AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(10038) + clients.Count.ToString() + StringLookup.Messages.GetString(10140));
					AddSyncMessage(ch.ClientID, TcpAction.ClientAdded, StringLookup.Messages.GetString(10168));
				}
			}

			catch (ObjectDisposedException)
			{
			}
			
			catch (Exception e)
			{
				AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10210) + e.Message);
			}
		}






		/// <summary>
		/// Send object to client and wait to return
		/// </summary>
		public object SendSync(int ClientID, Object obj)
		{
			try
			{
				return GetClient(ClientID).SendSync(obj);
			}
			catch (Exception e)
			{
				AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10262) + e.Message);
				// On failure the connection is closed and null is returned, so a caller sees the
				// same result as a null reply.
				CloseConnection(ClientID);
				return null;
			}
		}

		
		public void Send(Object data)
		{
			// Iterates a snapshot, so a failing client is logged with its ID and the broadcast
			// continues to the rest.
			foreach (Channel ch in GetAllClients())
			{
				try
				{
					ch.Send(data);
				}
				catch (Exception e)
				{
					AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10302) + e.Message + StringLookup.Messages.GetString(10352) + ch.ClientID);
				}
			}
		}

		public void Send(int ClientID, Object data)
		{
			try
			{
				Channel ch = GetClient(ClientID);
				ch.Send(data);
			}
			catch (Exception e)
			{
				AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(10358) + e.Message);
				// Unlike the broadcast, a failed send to a single client closes that client.
				CloseConnection(ClientID);
			}
		}
		
	}
}
