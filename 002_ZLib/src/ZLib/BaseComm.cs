using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Reflection;

namespace ZLib
{
    /// Base class for Server and Client objects.
    /// Contains diagnostic message mechanism, 
    /// File transfer mechanim
    /// and managment methods
    public abstract class BaseComm
    {
        /// <summary>
        /// Type of a Class which is used for object serialization / deserialization.
        /// If not registered, JBSerializer will be used
        /// Type has to be derviced from BaseSerial class found in this library
        /// </summary>
        internal static Type serializerType;

        /// <summary>
        /// List of all assemblies that will be examined for certain class attributes
        /// </summary>
        internal static List<Assembly> loadedAssemblies = new List<Assembly>();

        /// <summary>
        /// Singleton objects managed by ZBufLib.
        /// Type or Interface of singleton has to be registered with an instance.
        /// For every method call A new instances of singleton type/interface will be searched.
        /// First instance that can be assigned to the def type (basic type or interface) is used.
        /// This does not work for sRPC methods, because every sRPC call goes over some channel.
        /// </summary>
        internal static List<Object> singletons = new List<object>();

        /// <summary>
        /// Shared random number generator.
        /// </summary>
        internal static Random random = new Random();

        /// <summary>
        /// Queue of the diagnostic messages from static code (AddStaticDiagMess).
        /// </summary>
        private static AsyncMessanger staticMessenger = new AsyncMessanger();

        #region Events

        private Action<int, TcpAction, string> actionEvent;
        /// <summary>
        /// Event invoked when Action on TCP or Remote object server is performed
        /// Can be user - SendStructMsg(TcpAction) -  or  
        /// Internal Action performed by Channel and Client (Actions detected / requested on Server / client like , Connection lost, Connect / Reconnect methods etc.)connect, reconnect
        /// </summary>
        public event Action<int, TcpAction, string> ActionEvent
        {
            add { actionEvent += value; }
            remove { actionEvent -= value; }
        }

        private MessDel<MessContainer> diagnosticEvent;
        /// <summary>
        /// Event invoked when Diagnostic Message was requested by user or internally by the library
        /// Use AddAsyncMessage or AddSyncMessage methods for adding user diagnostic messages.
        /// </summary>
        public event MessDel<MessContainer> DiagnosticEvent
        {
            add { diagnosticEvent += value; }
            remove { diagnosticEvent -= value; }
        }

        /// <summary>
        /// Invoked when user requests data from the server
        /// The RPC object type with RPC Method called on server is passed as first argumetn
        /// Data returned by the RPCMeth function is passed later.
        /// </summary>
        private ObjectReceiveDelegate dataRx;
        public event ObjectReceiveDelegate DataRx
        {
            add { dataRx += value; }
            remove { dataRx -= value; }
        }

        #endregion

        /// <summary>
        /// Register type to be used for object serialization / deserialization.
        /// If not registered, JBSerializer will be used
        /// Type has to be derviced from BaseSerial class found in this library
        /// </summary>
        /// <param name="t">The type to use, i.e. typeof(JBSerializer)</param>
        public static void RegisterSerializerType(Type t)
        {
            // IsAssignableFrom also accepts BaseSerial itself and any interface or abstract type,
            // and it throws when t is null. Whether the type can be created is only found out
            // later, in CreateSerializer.
            var isSerializer = typeof(BaseSerial).IsAssignableFrom(t);
            if (!isSerializer) throw new Exception(StringLookup.Messages.GetString(4820));
            // This is a static field, so every client and server in the process shares the one
            // serializer type. Registering again replaces it for all serializers created after
            // that point.
            serializerType = t;
        }

        /// <summary>
        /// Called when the state or progress of a file transfer changes.
        /// </summary>
        virtual internal void OnFileTransferProgress(TransferAction act, int ClientID, FileTransferStatus stat, int Percent,
                                        string FileName, System.TimeSpan TimeLeft)
        {

        }

        #region Properties

        private string filesDirectory;
        /// <summary>
        /// Directory where Files sent from Partner are saved. 
        /// </summary>
        public string FilesDirectory { get { return filesDirectory; } set { filesDirectory = value; } }


        #endregion

        internal static BaseSerial CreateSerializer()
        {
            BaseSerial bs = null;
            if (serializerType != null)
            {
                // A new serializer is created on every call, so the registered type needs a public
                // parameterless constructor. If it has none, the error comes from Activator here
                // and not from RegisterSerializerType.
                bs = (BaseSerial)Activator.CreateInstance(serializerType);
            }
            else
            {
                bs = (BaseSerial)Activator.CreateInstance(typeof(JBSerializer));
            }
            // InstanceCreated runs on each fresh instance before it is returned, so any setup a
            // serializer needs is repeated for every serialize or deserialize call.
            if (bs != null) bs.InstanceCreated();
            return bs;
        }

        /// <summary>
        /// Called to create Channel of specific type
        /// </summary>
        virtual protected Channel CreateChannel()
        {
            // The base class makes no channel at all. A subclass that does not override this
            // returns null, and the caller then hits a NullReferenceException on first use.
            return null;
        }
        virtual protected Channel CreateChannel(TcpClient ClientSocket)
        {
            return null;
        }

        #region API Methods

        /// <summary>
        /// Static version of AddAsyncMessage method. Can be called by everyone.
        /// Used to trace errors in static code.
        /// </summary>
        public static void AddStaticDiagMess(int ClientID, MessageLevel ml, string mess)
        {
            // Every caller of the static diagnostic overloads ends up here with the client id set
            // to -1, so the incoming ClientID value is not passed on. Every Server and Client
            // raises these messages as its DiagnosticEvent.
            staticMessenger.AddMessage(new MessContainer() { _MessClass = ml, ClientID = -1, Message = mess });
        }
        public static void AddStaticDiagMess(MessageLevel ml, string mess)
        {
            AddStaticDiagMess(-1, ml, mess);
        }

        /// <summary>
        /// Serializes the object using specified Serializer
        /// </summary>
        public static byte[] SerilizeObject(object obj)
        {
            return CreateSerializer().Seriaize(obj);
        }

        /// <summary>
        /// Deserializes the object using specified Serializator
        /// </summary>
        public static object DeSerializeToObject(byte[] barr)
        {
            return CreateSerializer().Deserialize(barr);
        }
        /// <summary>
        /// Tests if your object can be serialized and deserialized
        /// </summary>
        public static void TestSerialization_Deserialiazation(object obj)
        {
            // The result is thrown away, so this only shows that no exception was raised on the
            // round trip. It does not compare the deserialized object with the original.
            DeSerializeToObject(SerilizeObject(obj));
        }

        #endregion

        #region Constructs

        public BaseComm()
        {
            // Both messengers have to exist before the handlers are attached below. Attaching
            // first would fail on a null reference.
            syncMessenger = new SyncMessangerEx();
            asyncMessenger = new AsyncMessanger();
            filesDirectory = StringLookup.Messages.GetString(4876);
            rxLock = new object();
            // Sync messages are raised as ActionEvent and async messages as DiagnosticEvent. The
            // two queues feed different public events.
            syncMessenger.MessEvent += ForwardAction;
            asyncMessenger.NotEmpty += ForwardDiagnostic;
            staticMessenger.NotEmpty += ForwardDiagnostic;
        }

        private SyncMessangerEx syncMessenger;
        private AsyncMessanger asyncMessenger;
        private object rxLock;

        #endregion

        #region Event Forwarders

        /// <summary>
        /// Forwards Event to Custom (user defined) event handler
        /// </summary>
        /// <param name="d"></param>
        private void ForwardDiagnostic(MessContainer d)
        {
            // The null check and the call read the field twice. A handler removed on another
            // thread in between can leave the delegate null at the moment it is invoked.
            if (diagnosticEvent != null) diagnosticEvent(d);
        }
        /// <summary>
        /// Forwards Event to Custom (user defined) event handler
        /// </summary>
        private void ForwardAction(int d, TcpAction s, string t)
        {
            if (actionEvent != null)
                actionEvent(d, s, t);
        }

        #endregion

        #region API

        #region Other

        /// <summary>
        /// Adds assembly to the list of assemblies that will be scanned for:
        /// - sRPC methods
        /// - Serializable Objects. 
        /// 
        /// NOTE: Only called in Server
        /// </summary>
        public static void AddAssembly(Assembly asmb)
        {
            // The Contains check keeps each assembly in the list only once. The list is static and
            // has no lock, so adding from several threads at the same time is not guarded.
            if (!loadedAssemblies.Contains(asmb)) loadedAssemblies.Add(asmb);
        }
        /// <summary>
        /// Adds assembly to the list of assemblies that will be scanned for:
        /// - sRPC methods
        /// - Serializable Objects. 
        /// 
        /// NOTE: Only called in Server
        /// </summary>
        public static void AddAssemblyForType(System.Type t)
        {
            if (!loadedAssemblies.Contains(t.Assembly)) loadedAssemblies.Add(t.Assembly);
        }

        /// <summary>
        /// Registers Singleton on server, Or Any Instance  
        /// NOTE: Only called in Server
        /// </summary>
        public static void RegisterSingleton(object sngl)
        {
            // If sngl is null, GetType throws here.
            var type = sngl.GetType();
            foreach (var o in singletons)
            {
                // Duplicates are found by exact runtime type, not by assignability. Two instances
                // of the same class are refused, but a subclass and its base class can both be
                // registered.
                if (o.GetType() == type)
                {
                    // A duplicate is only reported as an error diagnostic. No exception is thrown,
                    // and the instance registered first is kept.
                    AddStaticDiagMess(MessageLevel.Error, StringLookup.Messages.GetString(4890) + type.ToString() + StringLookup.Messages.GetString(4966));
                    return;
                }
            }

            singletons.Add(sngl);
        }
        #endregion

        #region Diagnostic Messages

        /// <summary>
        /// Adds Asynchronous Diagnostic Message.
        /// Should be used in case that You can't allow Channel to wait until message is sent.
        /// This can block communication. 
        /// </summary>
        /// <param name="ml">Mess Importance</param>
        /// <param name="mess">message</param>
        public void AddAsyncMessage(MessageLevel ml, string mess)
        {
            AddAsyncMessage(-1, ml, mess);
        }

        /// <summary>
        /// Adds Asynchronous Diagnostic Message.
        /// Should be used in case that You can't allow Channel to wait until message is sent.
        /// This can block communication. 
        /// </summary>
        /// <param name="Clientid">For what ClientIDThis message is issued.</param>
        /// <param name="ml">Mess Importance</param>
        /// <param name="mess">message</param>
        public void AddAsyncMessage(int Clientid, MessageLevel ml, string mess)
        {
            var container = new MessContainer()
            {
                _MessClass = ml,
                ClientID = Clientid,
                Message = mess
            };
            asyncMessenger.AddMessage(container);
        }

        /// <summary>
        /// Adds Asynchronous Diagnostic Message.
        /// Should be used in case that You can't allow Channel to wait until message is sent.
        /// This can block communication. 
        /// </summary>
        /// <param name="mc">Message container</param>
        public void Add_AsyncMessage(MessContainer mc)
        {
            asyncMessenger.AddMessage(mc);
        }

        /// <summary>
        /// Adds Synchronous Diagnostic Message
        /// </summary>
        public bool AddSyncMessage(int ClientID, TcpAction action, string mess)
        {
            // Returns whatever the sync messenger reports about accepting the message. The
            // condition for refusing it is decided in SyncMessangerEx.
            return syncMessenger.AddMessage(ClientID, action, mess);
        }
        #endregion

        #region ObjectReceive

        /// <summary>
        /// Event invoked when received object is received from Sender
        /// </summary>
        /// <param name="obj">Deserialized object</param>
        /// <param name="rxreq">Is this Call only Receive Call</param>
        /// <returns>If we requested data than you have to return data you want to send</returns>
        protected object ReceiveObject(int ClientID, object obj, bool rxreq)
        {
            // The handler runs while the lock is held, so objects received on any channel reach
            // the user's DataRx one at a time. A slow handler holds up every other receive.
            lock (rxLock)
            {
                // With no handler attached, a request that expects data back gets null as its
                // reply.
                if (dataRx == null) return null;
                return dataRx(ClientID, obj, rxreq);
            }
        }
        #endregion

        #region Util

        /// <summary>
        /// Returns path of running exe file 
        /// </summary>
        public static string StartupPath
        {
            get
            {
                // GetEntryAssembly returns null when there is no managed entry point, for example
                // under some hosts. In that case this getter throws.
                string location = System.Reflection.Assembly.GetEntryAssembly().Location;
                return System.IO.Path.GetDirectoryName(location);
            }
        }

        #endregion

        #endregion

    }
}
