using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using lantavel;

namespace ZLib
{
    /// <summary>
    /// основной класс канала обмена
    /// с сервером или клиентом
    /// При создании требует хэндл сокета Sock и объект BaseComm (только для внутренних целей)
    /// Если Sock==null , то сокет будет создан внутри класса.
    /// Метод ConnectSync(host, port) выполняет подключение сокета.
    /// Отправка данных в сокет производится в отдельном потоке, чтение данных из сокета
    /// выполняется асинхронно.
    /// 
    /// Существует внешняя функция AfterSocketConnected, которую необходимо выполнить после успешного 
    /// подключения сокета на сервере и после подключения сокета к серверу.
    /// Эти соединения невозможно выполнить из класса канала, т.к. для сервера
    /// это делается при соединении сокета, а для клиента это делает прикладная программа
    /// вызовом метода ConnectSync, после которого необходимо вызвать AfterSocketConnected.
    /// </summary>
    public class RawChannel : IDisposable
    {
        public RawChannel(BaseComm parent) : this(null,parent)
        {
        }

        public RawChannel(TcpClient Sock, BaseComm parent)
        {
            _ConnectionSuccessfull = false;
            _connectDone = false;
            _ConnectionTimeout = 5000;
            _ConnectThreadEvent = new AutoResetEvent(false);
            _ConnectProcessEndedEvent = new AutoResetEvent(false);
            _InBuffer = new MemoryStream();
            _RemoveChannelAt = DateTime.MinValue;
            SendThreadStop = false;
            _SendingThreadEvent = new AutoResetEvent(false);
            _SendingQueue = new Queue<byte[]>();
            _parent = parent;

            if (Sock != null)
                ClientSocket = Sock;
            else
                ClientSocket = new TcpClient();

            _ClientID = BaseComm.random.Next();

            ClientSocket.SendBufferSize = 65536;
            ClientSocket.SendTimeout = Config.SEND_TIMEOUT;
            ClientSocket.ReceiveTimeout = 20000;
            ClientSocket.ReceiveBufferSize = 65536;
            _DataBuffer = new Byte[ClientSocket.ReceiveBufferSize];

            StartSendingThread();
        }

        public int ConnectionTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ConnectionTimeout;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ConnectionTimeout = value;
            }
        }

        /// <summary>
        /// метод put для помещения любых объектов во внутренний массив
        /// дополнительных объектов
        /// </summary>
        public void Put(string Name, object obj)
        {
            if (_ado_object_list.ContainsKey(Name))
                _ado_object_list[Name] = obj;
            else
                _ado_object_list.Add(Name, obj);
        }

        /// <summary>
        /// метод get для получения любых объектов по имени из внутреннего массива
        /// дополнительных объектов
        /// </summary>
        public object Get(string Name)
        {
            if (_ado_object_list.ContainsKey(Name))
                return _ado_object_list[Name];
            else
                return null;
        }

        /// <summary>
        /// Синхронное подключение клиента к заданным host и port
        /// </summary>
        public bool ConnectSync(string host, int port)
        {
            _connectDone = false;
            _ConnectThreadEvent.Reset();
            _ConnectionSuccessfull = false;
            // The callback is SocketConnected, which sets _connectDone and signals
            // _ConnectThreadEvent on both success and failure.
            ClientSocket.BeginConnect(host, port, new AsyncCallback(SocketConnected), this);
            // After ten seconds the method gives up waiting and returns _connectDone, which is
            // still false unless the callback already ran.
            bool signalise = _ConnectThreadEvent.WaitOne(Config.CONNNECT_TIMEOUT, false);
            if (!signalise) Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(5592));
            return _connectDone;
        }

        /// <summary>
        /// включен ли канал, т.е. была ли введена связь с сервером
        /// </summary>
        public virtual bool ChannelConnected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ConnectionSuccessfull;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BaseComm GetParent()
        {
            return _parent;
        }

        public int ClientID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            { 
                return _ClientID; 
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool WaitConnectProcess()
        {
            // Waits up to ConnectionTimeout milliseconds (default 5000) for the connect process to
            // end; the connected flag is what that process decided, or false if it did not end.
            if (!_ConnectProcessEndedEvent.WaitOne(_ConnectionTimeout, false))
                _ConnectionSuccessfull = false;
            return _ConnectionSuccessfull;
        }
        /// <summary>
        /// является ли владелец канала сервером
        /// </summary>
        protected bool IsServer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Without a parent the channel cannot tell client from server, so Close on such a
                // channel reaches the generic catch and only logs.
                if (_parent == null)
                    throw new Exception(StringLookup.Messages.UIKKu3Vv8(5656));
                return (_parent is Server);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void StartSendingThread()
        {
            _SendingThread = new Thread(new ThreadStart(SendStartThreadProc));
            _SendingThread.IsBackground = true;
            _SendingThread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SendStartThreadProc()
        {
            // One event wake drains the whole queue, so several SendBytes calls made before the
            // thread runs are all sent in order.
            while (!SendThreadStop)
            {
                _SendingThreadEvent.WaitOne();
                // Once SendThreadStop is set, queued bytes that have not been dequeued are never
                // sent.
                while (_SendingQueue.Count > 0 && !SendThreadStop)
                {
                    byte[] databytes;
                    lock (_SendingQueue) databytes = _SendingQueue.Dequeue();
                    SendRawData(databytes);
                }
            }
        }

        /// <summary>
        /// функция, которую необходимо вызывать извне при успешной инициализации объекта.
        /// Обычно вызывается при выполнении клиентом сокет-подключения или при правильной
        /// инициализации серверного сокета, нет способа автоматизировать вызов
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AfterSocketConnected()
        {
            // The order matters: the input buffer is reset before the first BeginRead, and the
            // timer starts only after the stream exists, because Close disposes _NetworkStream.
            RxReset();
            PrepareSystemAfterConnection();
            _TimerWithTry = new TimerWithTry(this);
            _TimerWithTry.Period = 500;
            _TimerWithTry._Tick += new Action(TimerTick);
            _TimerWithTry.Start();
            // Both timestamps start at connect time so the first ReadCallback does not measure a
            // gap from DateTime.MinValue and reset the buffer.
            LastSendTime = DateTime.Now;
            LastReceiveTime = DateTime.Now;
        }

        /// <summary>
        /// этот метод выполняется по таймеру каждые 0.5 сек: проверяет обрыв сокета
        /// и закрывает канал по истечении времени, заданного KillChannelAfter
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void TimerTick()
        {
            // A readable socket with zero bytes on a peek means the peer has closed; plain
            // readability can just mean data has arrived.
            bool SocketLost = ClientSocket.Client.Poll(0, SelectMode.SelectRead);
            if (SocketLost)
            {
                byte[] temp = new byte[1];
                if (ClientSocket.Client.Receive(temp, SocketFlags.Peek) == 0)
                {
                    // This exception goes to TimerWithTry, which owns the tick.
                    throw new IOException();
                }
            }

            // DateTime.MinValue means no shutdown is scheduled.
            if (_RemoveChannelAt != DateTime.MinValue)
            {
                if (DateTime.Now > _RemoveChannelAt)
                {
                    Close();
                    return;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void KillChannelAfter(int Sec)
        {
            // Sec is in seconds; for example, 30 schedules Close for the first timer tick more
            // than 30 seconds from now, within about 0.5 s.
            if (Sec == -1) // never kill the channel
                _RemoveChannelAt = DateTime.MinValue;
            else _RemoveChannelAt = DateTime.Now + new TimeSpan(0, 0, Sec);
        }
        /// <summary>
        /// закрытие канала обмена, остановка потока отправки
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Close()
        {
            try
            {
                // Stopping the sending thread comes first so it takes no more queued data while
                // the stream is being torn down.
                SendThreadStop = true;
                // Wakes the sending thread so it sees the stop flag and ends.
                _SendingThreadEvent.Set();
                Add_AsyncMessage(MessageLevel.Info, StringLookup.Messages.UIKKu3Vv8(5706));
                Add_SyncMessage(_ClientID, TcpAction.Disconnected, StringLookup.Messages.UIKKu3Vv8(5774));
                if (IsServer)
                {
                    Server me = (_parent as Server);
                    // On the server side the channel removes itself from the client list by
                    // _ClientID before the stream and socket close.
                    lock (me.clients) me.clients.Remove(_ClientID);
                    Add_SyncMessage(_ClientID, TcpAction.Removed, StringLookup.Messages.UIKKu3Vv8(5816));
                    Add_AsyncMessage(MessageLevel.Info, StringLookup.Messages.UIKKu3Vv8(5848) + me.clients.Count.ToString() + StringLookup.Messages.UIKKu3Vv8(5920));
                }
                _ConnectionSuccessfull = false;
                // _NetworkStream is null if AfterSocketConnected never ran; the socket and timer
                // are closed all the same.
                if (_NetworkStream != null)
                    _NetworkStream.Dispose();
                if (ClientSocket != null)
                    ClientSocket.Close();
                if (_TimerWithTry != null)
                    _TimerWithTry.Dispose();
                Dispose();
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(5948) + ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void RxReset()
        {
            _InBuffer = new MemoryStream();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void PrepareSystemAfterConnection()
        {
            _NetworkStream = ClientSocket.GetStream();
            _NetworkStream.BeginRead(_DataBuffer, 0, _DataBuffer.Length, new AsyncCallback(ReadCallback), _DataBuffer);
        }
        /// <summary>
        /// функция обработки данных
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ReadCallback(IAsyncResult asyncResult)
        {
            try
            {
                // If more than ConnectionTimeout ms have passed since the last read, partial data
                // in _InBuffer is stale and is dropped before the new bytes are handled.
                var elapsed = DateTime.Now - LastReceiveTime;
                LastReceiveTime = DateTime.Now;
                if (elapsed.TotalMilliseconds > ConnectionTimeout)
                    RxReset();

                // A result of zero means the peer closed the connection gracefully.
                int len = _NetworkStream.EndRead(asyncResult);

                bool noData = len == 0;
                if (noData)
                {
                    //если нуль - данных нет, завершение работы
                    Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(5992));
                    Close();
                    return;
                }
                else
                {
                    // The bytes are copied out because _DataBuffer is reused at once by the next
                    // BeginRead.
                    Byte[] rxbuf = new byte[len];
                    Array.Copy(_DataBuffer, 0, rxbuf, 0, len);
                    DataReceived(rxbuf);

                    // The next read is issued only after DataReceived returns, so callbacks never
                    // overlap and data arrives in order.
                    ContinueRead();

                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                // An exception whose message contains both looked-up fragments is taken as the
                // socket closing and returns without closing again.
                bool excSocketClosed = ex.Message.IndexOf(StringLookup.Messages.UIKKu3Vv8(6082)) != -1 && ex.Message.IndexOf(StringLookup.Messages.UIKKu3Vv8(6148)) != -1;
                if (excSocketClosed)
                    return;
                Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(6216) + ex.Message);
                Close();
            }
        }

        /// <summary>
        /// Hook for subclasses; data is received in arbitrary TCP chunks, not message frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void DataReceived(byte[] data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ContinueRead()
        {
            _NetworkStream.BeginRead(_DataBuffer, 0, _DataBuffer.Length, new AsyncCallback(ReadCallback), _DataBuffer);
        }

        /// <summary>
        /// отправить буфер с байтами barr в очередь отправки асинхронно
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendBytes(byte[] barr)
        {
            // Queue<T> is not thread-safe, so callers and the sending thread take it in turn.
            lock (_SendingQueue) _SendingQueue.Enqueue(barr);
            _SendingThreadEvent.Set();
        }

        /// <summary>
        /// отправить буфер с байтами barr в сокет синхронно
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SendRawData(byte[] databytes)
        {
            try
            {
                // A blocking write limited by SendTimeout of 20000 ms; a failure is only logged
                // and does not close the channel.
                _NetworkStream.Write(databytes, 0, databytes.Length);
                LastSendTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(6272) + ex.Message);
            }
        }

        /// <summary>
        /// извлечение сокета из системы взаимодействия
        /// </summary>
        public TcpClient Client
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return ClientSocket;
            }
        }

        /// <summary>
        /// передать сообщение владельцу канала
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add_AsyncMessage(MessageLevel ml, string mess)
        {
            try
            {
                // A missing or failing parent must not break socket callbacks, so every error is
                // swallowed.
                _parent.AddAsyncMessage(ml, mess);
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Add_SyncMessage(int ClientID, TcpAction action, string mess)
        {
            try
            {
                return _parent.AddSyncMessage(ClientID, action, mess);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// завершение асинхронного подключения сокета
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void SocketConnected(IAsyncResult ar)
        {
            try
            {
                // EndConnect throws if the connect failed; both paths signal the event so
                // ConnectSync never waits out the full ten seconds for nothing.
                ClientSocket.EndConnect(ar);
                _connectDone = true;
                _ConnectThreadEvent.Set();
            }
            catch (Exception ex)
            {
                _connectDone = false;
                _ConnectThreadEvent.Set();
                Add_AsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(6328) + ex.Message);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Dispose()
        {
            // Dispose only stops the timer; the socket and stream are released by Close.
            try
            {
                if (_TimerWithTry != null)
                    _TimerWithTry.Dispose();
            }
            catch
            {
            }
        }
        /// <summary>
        /// включено ли подключение объекта к серверу
        /// </summary>
        protected bool _ConnectionSuccessfull;
        protected BaseComm _parent;
        protected int _ClientID;
        protected byte[] _DataBuffer;
        protected TcpClient ClientSocket;
        protected Stream _NetworkStream;
        internal DateTime LastSendTime;
        internal DateTime LastReceiveTime;
        /// <summary>
        /// установилось ли соединение с сервером,нужно для завершения синхронного
        /// подключения клиента
        /// </summary>
        private bool _connectDone;
        private AutoResetEvent _ConnectThreadEvent;
        /// <summary>
        /// сигнал конца выполнения процесса подключения нового клиента сервером
        /// </summary>
        protected AutoResetEvent _ConnectProcessEndedEvent;
        private MemoryStream _InBuffer;

        private TimerWithTry _TimerWithTry;
        private DateTime _RemoveChannelAt;
        protected bool SendThreadStop;
        private Thread _SendingThread;
        private AutoResetEvent _SendingThreadEvent;
        private Queue<Byte[]> _SendingQueue;

        /// <summary>
        /// список для работы с коллекциями объектов
        /// </summary>
        private Dictionary<string, object> _ado_object_list = new Dictionary<string, object>();
        /// <summary>
        /// универсальное поле
        /// </summary>
        public object Tag;


        private int _ConnectionTimeout;
    }
}
