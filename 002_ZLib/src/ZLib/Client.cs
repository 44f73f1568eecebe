using System;
using System.Text;
using RemoteProxying;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using lantavel;

namespace ZLib
{
    /// <summary>
    /// Main Object for instantiating CLIENT Objects.
    /// Client object are used to Connect(...) to Server. 
    /// User can send Data, messages to the server and receive Data and messages From Server.
    /// 
    /// Client object contain Sync and Async queques.
    /// Sync queque provides Diagnostic Messages, Tcp Events (Channel Events), and Optional user data.
    /// Async Messages are Diagnostic Messages only.
    /// 
    /// There are two types of Channels in client objects
    /// 1) AsyncChannel -  Bidirectional Channel usuing only one TCP connection
    /// and Async. Send and Receive methods
    /// Call Connect() to instantiate this channel
    /// 2) SybcChannel - Bidirectional Channel using two TCP connections
    /// and SendSync / ReceiveSync methods.
    /// Call ConnectSync() to instantiate this channel
    /// 
    /// </summary>
    public class Client : BaseComm, ISyncRPCSender
    {

        #region Private properties

        protected Channel _ClientHandler = null;
        bool isConnecting = false;
        private string host = StringLookup.Messages.GetString(5014);
        private int port = Config.PORT_NUM;
        #endregion

        /// <summary>
        /// Constructor that initializes client to work on specific host and port
        /// Host can be IP adress or DNS name.
        /// </summary>
        /// <param name="host">Host to connect to</param>
        /// <param name="port">TCP port</param>
        public Client(string host, int port) : this()
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Client for the default host and port of the field initialisers.
        /// </summary>
        public Client()
        {
            // The reconnect timer is started from the constructor, so every Client ticks once a
            // second, even if it never connects, until Close stops it.
            reconnectTimer = new TimerWithTry(this);
            reconnectTimer.Period = 1000;
            reconnectTimer._Tick += OnReconnectTimerTick;
            reconnectTimer.Start();
            connRequest = new ConnRequestObject();
        }

        /// <summary>
        /// You can change Host and Port of this client
        /// </summary>
        /// <param name="host">Host to connect to
        /// Host can be IP adress or DNS name.
        /// </param>
        /// <param name="port">TCP port</param>
        public void SetHostAndPort(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public Channel GetChannel() { return _ClientHandler; }
        /// <summary>
        /// Zero is the default enum value. TryConnect sets Connected before it tries, and Close
        /// sets Closed, so auto-reconnect only runs once a connect has been attempted and Close has
        /// not been called.
        /// </summary>
        private ConnectionState connectionState = 0;

        private bool autoReconnect = false;
        private TimerWithTry reconnectTimer;
        private int secondsBetweenReconnect = 10;
        private short keepAlivePeriodSec = 10;
        private System.DateTime lastConnectAttempt;
        /// <summary>
        /// Maximum number of reconnect attempts, -1 for unlimited
        /// </summary>
        public int MaxReconnectAttempts
        {
            get
            {
                return maxReconnectAttempts;
            }
            set
            {
                maxReconnectAttempts = value;
            }
        }
        private ConnRequestObject connRequest;
        private ClientFileData fileInfo;
        internal bool keepAliveEnabled = false;
        private int maxReconnectAttempts = 20;
        private int reconnectAttempts = 0;

        public event ClientFileData FileInfo
        {
            add { fileInfo += value; }
            remove { fileInfo -= value; }
        }

        public void SetCredentials(object user, object pass)
        {
            connRequest.User = user;
            connRequest.Password = pass;

        }
        public void SendFile(string filepath)
        {
            var sc = new StreamContainer(filepath);
            _ClientHandler.SendStream(sc);
        }

        #region Internal properties
        /// <summary>
        /// The credentials object, the first thing sent on a new socket.
        /// </summary>
        internal ConnRequestObject GetConnectRequest()
        {
            return connRequest;
        }
        private int connectionTimeout = Config.CONNNECT_TIMEOUT;
        #endregion

        /// <summary>
        /// Host name or IP adress of the server.
        /// </summary>
        public string Host { get { return host; } set { host = value; } }

        /// <summary>
        /// Gets or Sets Interval in seconds at which connection will be checked for TCP keep alive messages
        /// Used to check for connection loss
        /// </summary>
        public short KeepConnectionAlivePeriodSec { get { return keepAlivePeriodSec; } set { keepAlivePeriodSec = value; } }
        /// <summary>
        /// Checks or Sets wether connection is checked by e.g.
        /// sending TCP keep alive messages
        /// </summary>
        public bool KeepConnectionAlive { get { return keepAliveEnabled; } set { keepAliveEnabled = value; } }
        /// <summary>
        /// How many seconds to wait between attempts to reconnect to server on failed / lost connection
        /// </summary>
        public int SecondsBetweenReconnect { get { return secondsBetweenReconnect; } set { secondsBetweenReconnect = value; } }
        /// <summary>
        /// Are we reconnecting
        /// </summary>
        public bool AutoReconnect { get { return autoReconnect; } set { autoReconnect = value; } }

        internal override void OnFileTransferProgress(TransferAction act, int ClientID, FileTransferStatus stat, int Percent,
                                            string FileName, TimeSpan TimeLeft)
        {
            if (fileInfo == null) return;
            fileInfo(act, stat, Percent, FileName, TimeLeft);
        }

        private void OnReconnectTimerTick()
        {
            // While connected, the attempt time and counter are kept fresh. After a drop, the
            // first retry therefore waits secondsBetweenReconnect counted from the last tick that
            // saw the link up.
            if (Connected)
            {
                lastConnectAttempt = DateTime.Now;
                reconnectAttempts = 0;
                return;
            }
            if (!autoReconnect) return;
            // Here ConnectionState.Connected means "a connection is wanted": TryConnect sets it
            // before it tries, and Close clears it. This stops reconnects after the user has
            // closed the client.
            if (connectionState != ConnectionState.Connected) return;
            var elapsed = DateTime.Now - lastConnectAttempt;
            if (elapsed.TotalSeconds < secondsBetweenReconnect) return;
            // At most maxReconnectAttempts attempts run; a value of -1 removes the limit.
            if (!(reconnectAttempts < maxReconnectAttempts || maxReconnectAttempts == -1)) return;
            reconnectAttempts++;
            AddAsyncMessage(MessageLevel.Warning, StringLookup.Messages.GetString(5058));
            AddSyncMessage(-1, TcpAction.Reconnecting, StringLookup.Messages.GetString(5100));
            TryConnect();
        }


        /// <summary>
        /// Creates proxy for RPC object with interface defined.
        /// Proxy will send all call via this Client to the Server.
        /// NOTE: Server has to register Implementation of the RPCObject with sRace.AddStaticRPCImplementation(typeof(rpcObjImp)); 
        /// Otherwise Server will not know what is Type of RPC Object is being called.  
        /// </summary>
        /// <returns>Returns transparent proxy of object. Casting to specific interface is possible on this object.</returns>
        public object CreateProxy(Type ObjectToProxyType)
        {
            return new RpcProxy(ObjectToProxyType, this).GetTransparentProxy();

        }
        /// <summary>
        /// How many milliseconds is client should wait while connecting for server response
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                // With no channel yet, the stored value is returned. Once a channel exists, the
                // channel's value wins and is copied back into the field.
                if (_ClientHandler == null) return connectionTimeout;
                connectionTimeout = _ClientHandler.ConnectionTimeout;
                return connectionTimeout;
            }
            set
            {
                connectionTimeout = value;
                if (_ClientHandler == null) return;
                _ClientHandler.ConnectionTimeout = connectionTimeout;
            }
        }

        protected override Channel CreateChannel()
        {
            var chn = new Channel(this);
            // New channels take the stored timeout, so a value set before Connect still applies.
            chn.ConnectionTimeout = connectionTimeout;
            return chn;
        }

        /// <summary>
        /// Method for acquiring new Sync Channel.
        /// When called it will block the Client until at least one Seperate TCP channel is connected to the server.
        /// </summary>
        /// <returns>Returns true if connection was created.</returns>
        public bool ConnectSync()
        {
            // Connecting by hand resets the counter so that earlier failed auto-reconnects do not
            // use up the limit.
            reconnectAttempts = 0;
            return TryConnect();
        }
        /// <summary>
        /// Method for acquiring new Async Channel.
        /// When called it will set status to Connecting until it is connected.
        /// </summary>
        public void Connect()
        {
            reconnectAttempts = 0;
            // The connect runs off the caller's thread. Its result is only reported through
            // diagnostic and action messages.
            Decoupler<bool>.Decouple(ConnectDecoupled, true, 0);
        }

        private bool TryConnect()
        {
            // The flag is a plain bool with no lock. It stops a timer tick from starting a second
            // connect while one is running, but two threads can still pass the check at the same
            // moment.
            if (isConnecting)
            {
                AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5142));
                return false;
            }
            try
            {
                // This is set before the attempt on purpose, so that a failed first connect still
                // lets the timer retry it.
                connectionState = ConnectionState.Connected;
                // Close stops the reconnect timer; a new connect starts it again.
                reconnectTimer.Start();
                lastConnectAttempt = System.DateTime.Now;
                isConnecting = true;
                // Each attempt closes the old channel and its socket before replacing it.
                if (_ClientHandler != null)
                    _ClientHandler.Close();
                _ClientHandler = CreateChannel();
                _ClientHandler.ObjRx = new ObjectReceiveDelegate(ReceiveObject);
                var socketConnected = _ClientHandler.ConnectSync(host, port);
                if (socketConnected)
                {
                    _ClientHandler.AfterSocketConnected();
                    // The short pause comes after AfterSocketConnected and before the credentials
                    // are sent. It gives the channel time to set up, presumably so the first
                    // message is not lost.
                    Thread.Sleep(100);
                    _ClientHandler.Send(GetConnectRequest());
                    var processConnected = _ClientHandler.WaitConnectProcess();
                    if (processConnected)
                    {
                        // SSLChannel is tested before AsyncChannel, presumably because it is the
                        // more specific type and both checks would match.
                        if (_ClientHandler is SSLChannel)
                        {
                            AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(5188));
                        }
                        else if (_ClientHandler is AsyncChannel)
                        {
                            AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(5238));
                        }
                        else if (_ClientHandler != null)
                        {
                            AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(5306));
                        }
                        NotifyConnectionFinalized();
                        return true;
                    }

                    // The socket is connected but the handshake or login failed, so it is closed.
                    _ClientHandler.Close();
                    AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5350));
                    return false;

                }
                else
                {
                    AddAsyncMessage(MessageLevel.Info, StringLookup.Messages.GetString(5412));
                }

                return false;
            }
            catch (Exception ex)
            {
                // If CreateChannel threw before the field was assigned, _ClientHandler is null or
                // still the previous channel. The Close call then throws from inside the catch, or
                // closes the old channel.
                _ClientHandler.Close();
                AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5468) + ex.Message);
                return false;
            }
            finally
            {
                // The flag is always cleared, even on exceptions, so one failure does not block
                // all later connects.
                isConnecting = false;
            }
        }
        internal virtual void NotifyConnectionFinalized()
        {
            // The sync ConnectionFinalized event is raised only if the channel still reports
            // connected after the handshake.
            if (!Connected) return;
            AddSyncMessage(0, TcpAction.ConnectionFinalized, StringLookup.Messages.GetString(5492));
        }

        public bool Connected
        {
            get
            {
                return _ClientHandler != null && _ClientHandler.ChannelConnected;
            }
        }
        /// <summary>
        /// Closes all Channels.
        /// All open sigle channels will be closed.
        /// </summary>
        public void Close()
        {
            try
            {
                connectionState = ConnectionState.Closed;
                reconnectTimer.Stop();
                _ClientHandler.Close();
            }
            catch (Exception e)
            {
                AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5528) + e.Message);
            }
        }
        /// <summary>
        /// Send some data to the server.
        /// </summary>
        /// <param name="obj">User data</param>
        /// <returns>The data that server returns</returns>
        public object SendSync(object obj)
        {
            try
            {
                // If no connect has ever run, _ClientHandler is null; the exception is caught and
                // null is returned.
                return _ClientHandler.SendSync(obj);
            }
            catch (Exception e)
            {
                AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5548) + e.Message);
                // Any failure to send closes the channel. This lets the reconnect timer take over
                // while AutoReconnect is on.
                if (_ClientHandler != null)
                    _ClientHandler.Close();
                return null;

            }
        }
        /// <summary>
        /// Send some data to the server. The async. channel has to be created with Connect(...) method.
        /// </summary>
        /// <param name="data">User data</param>
        public void Send(object data)
        {
            try
            {
                _ClientHandler.Send(data);
            }
            catch (Exception e)
            {
                AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.GetString(5574) + e.Message);
                if (_ClientHandler != null)
                    _ClientHandler.Close();
            }
        }

        private void ConnectDecoupled(bool d)
        {
            TryConnect();
        }
    }
}
