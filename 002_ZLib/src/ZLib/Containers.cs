using System;

namespace ZLib
{
    [Serializable]
    public class SyncMessContainer
    {
        public int ClientID;
        public int int_mess;
        public string Message;
        public object Tag;
        public override string ToString()
        {
            return Message + ":" + int_mess.ToString();
        }
    }

    /// <summary>
    /// Used to send messages between threads
    /// </summary>
    [Serializable]
    public class MessContainer
    {
        public int ClientID;
        public MessageLevel _MessClass;
        public string Message;
        public object Tag;
        public override string ToString()
        {
            return _MessClass.ToString() + ":" + Message;
        }
    }

    /// <summary>
    /// The serializable object container
    /// </summary>
    [Serializable]
    public class ObjContainer
    {
        static Random rnd;
        static ObjContainer()
        {
            rnd = new Random();
        }
        public bool ToBeDelayed;
        public int ClientID;
        public object Obj;
        public bool Zipped;
        public bool ResponseRequired;
        public bool IsResponse;
        public int RequestID;
        public bool WithAsync;
        public int ResponseID;
        public ObjContainer()
        {
            // Each container gets a random RequestID; two requests can collide, since nothing
            // checks uniqueness. Random is not thread-safe, so concurrent requests take it in turn.
            lock (rnd) RequestID = rnd.Next();
        }
    }
    
    /// <summary>
    /// Not serializable, so it stays on the local side and stamps arrival time with local clock
    /// time.
    /// </summary>
    public class ObjContainerHolder
    {
        public ObjContainer _ObjContainer;
        public DateTime ReceivedAt;
        public ObjContainerHolder(ObjContainer oc)
        {
            _ObjContainer = oc;
            ReceivedAt = DateTime.Now;
        }
    }

    /// <summary>
    /// Keep Alive period
    /// </summary>
    [Serializable]
    public class ConnectionAliveObject
    {
        public Int16 KeepConnectionAlivePeriodSec;
        public string CodeMessage;
        public object Tag;
    }

    [Serializable]
    public class ConnRequestObject
    {
        public object User;
        public object Password;
    }

    [Serializable]
    public class ConnConfirmedObject
    {
        public bool LoginOK;
    }

    /// <summary>
    /// Common type of the file-transfer containers.
    /// </summary>
    public interface IChunkItem { }

    /// <summary>
    /// For file transfer, maintains one chunk at a time
    /// </summary>
    [Serializable]
    public class ChunkContainer:IChunkItem
    {
        public int Length;
        public bool Abort;
        public byte[] FileData;
        public UInt16 Crc;
        public int CurrentChunk;
        public ChunkDescriptor Descriptor;
        public int ContainerID;
        public bool FirstChunk;
        /// <summary>
        /// Must be called after FileData is final; any later change to FileData makes SRC_OK fail.
        /// A null FileData throws.
        /// </summary>
        public void SRC(){
            Crc16Ccitt crc = new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.Zeros);
             // Both sides use the Zeros start value, so sender and receiver must keep the same
             // InitialCrcValue or every chunk fails the check.
             Crc=crc.ComputeChecksum(FileData);
        }
        public bool SRC_OK() {
            Crc16Ccitt crc16 = new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.Zeros);
            return crc16.ComputeChecksum(FileData) == Crc;
        }
    }

    [Serializable]
    public class ChunkContainerResponse:IChunkItem
    {
        public string Message;
        public int ContainerID;
        public bool OK;
        public bool MustAbort;
    }


    [Serializable]
    public class ChunkDescriptor:IChunkItem
    {
        /// <summary>
        /// A 10 KB file in 4 KB chunks gives TotalChanks 3, the last chunk holding 2 KB.
        /// </summary>
        public int TotalChanks;
        /// <summary>
        /// The size of the buffer to be used to write the chunks
        /// The last chunk may be smaller
        /// </summary>
        public int ChunkSize;
        public string FileName;
        public string DirName;
        public string Sender;
    }




}
