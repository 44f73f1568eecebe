using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using FileTransfer;
using ReflectionInvocation;
using TypeResolution;

namespace ZLib
{
	/// <summary>
	/// Объёкт описывает одно соединение по протоколу TCP и ассоциированные с ним данные и операции.
	/// </summary>
	public class Channel : RawChannel
	{
		private MemoryStream rxObjBytes = new MemoryStream();
		protected ObjContainer _RetObj;
		private ObjContainer _RespObj; ///<последний принятый ответ; его ждёт SendSync

		private int rxObjSize;
		protected AutoResetEvent _RespObjReceivedEvent = new AutoResetEvent(false); ///<объект синхронизации обработки события прибытия пакета

		private int syncTimeout = 10000; ///<Время ожидания ответа в синхронном режиме

		public ObjectReceiveDelegate ObjRx; 		///<Делегат для получения событий о приеме объекта по сети

		private TypeResolver typeResolver;
		private Thread sendThread;
		protected SQueue InQue;
		private SQueue delayedQueue;
		protected AutoResetEvent _SendEvent;
		private ChunkSender fileTransfer;
		private AutoResetEvent fOutQueAsync;
		private bool _ClientConnectWithKeepAlive;
		private short _ClientKeepConnectionAlivePeriodSec;
		public ClientFileData _ClientFileData;
		public LocFileNameGenDelegate LocFileNameGenCallBack;
		private bool _RxObjSizeKnown;
		private Queue<byte> _RxBytes;
		private bool isInResponceProcessing;

		/// <summary>
		/// Конструктор объёкта Channel, используемый для серверной стороны
		/// </summary>
		/// <param name="parent">Родительский объект - сервер</param>
		public Channel(BaseComm parent)
			: this(null, parent)
		{
		}

		/// <summary>
		/// Коструктор объекта Channel, используемый для клиентской стороны
		/// </summary>
		/// <param name="Sock">Сокет для работы соединения</param>
		/// <param name="parent">Родитель - клиент</param>
		public Channel(TcpClient Sock, BaseComm parent)
			: base(Sock, parent)
		{
			InQue = new SQueue();
			delayedQueue = new SQueue();
			_SendEvent = new AutoResetEvent(false);
			fOutQueAsync = new AutoResetEvent(false);

			_ClientConnectWithKeepAlive = false;
			_ClientKeepConnectionAlivePeriodSec = 10;

			_RxObjSizeKnown = false;
			_RxBytes = new Queue<byte>();
			isInResponceProcessing = false;

			typeResolver = new TypeResolver();
			fileTransfer = new ChunkSender(this);
			// Основная задача этого потока - отправлять объекты из очереди.
			StartSendingThreadChan();
		}

		#region Отправка больших данных (файлов, потоков)

		/// <summary>
		/// Ставит поток в очередь на отправку
		/// </summary>
		/// <param name="stream_cont">Объект заголовка передачи потока</param>
		public void SendStream(StreamContainer stream_cont)
		{
			fileTransfer.Enqueue(stream_cont);
		}

		/// <summary>
		/// Возвращает объект, отвечающий за работу с фалами (загрузка, выгрузка)
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ChunkSender GetFileTransfer()
		{
			return fileTransfer;
		}

		/// <summary>
		/// Вычисляет имя сохраняемого локального файла (папка + имя файла). Любые вычисления
		/// относительно RemoteFilename на данный момент можно делать.
		/// </summary>
		/// <param name="RemoteFilename">Имя файла на другой стороне - Forma + Filename</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string GenerateLocalFileName(string RemoteFilename)
		{
			string locname;
			string ret;
			if (LocFileNameGenCallBack != null)
			{
				ret = LocFileNameGenCallBack.Invoke(RemoteFilename);
			}
			else
			{
				locname = Path.GetFileName(RemoteFilename);
				if (GetParent().FilesDirectory == null)
				{
					ret = locname;
				}
				else
				{
					if (!Directory.Exists(GetParent().FilesDirectory))
					{
						try
						{
							Directory.CreateDirectory(GetParent().FilesDirectory);
						}
						catch (Exception e)
						{
							Add_AsyncMessage(MessageLevel.Error, "Невозможно создать директорию для сохранения файлов: " + e.Message);
							return locname;
						}
					}
					locname = Path.Combine(GetParent().FilesDirectory, locname);
					ret = locname;
				}
			}
			return ret;
		}

		/// <summary>
		/// Возвращает информацию о том, передается ли какой либо файл по данному каналу
		/// </summary>
		public bool IsFileTransferringNow
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return fileTransfer.IsTransferring();
			}
		}

		/// <summary>
		/// Принудительно прерывает передачу файлов
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AbortFileTransfer()
		{
			fileTransfer.AbortPending();
			Add_AsyncMessage(MessageLevel.Warning, "Закрое соединение по требованию пользователя");
		}
		#endregion

		#region Работа с сетью


		/// <summary>
		/// Начинает новый поток в приложении для обработки исходящей очереди объектов
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartSendingThreadChan()
		{
			sendThread = new Thread(Channel_SendingThreadEntryPoint);
			sendThread.IsBackground = true;
			sendThread.Start();
		}		

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Channel_SendingThreadEntryPoint()
		{
			int TimeToWait = 500;
			var startPriorityTime = DateTime.MinValue;

			while (!SendThreadStop)
			{
				// выжидание сигнала о появлении в очереди хоть одного объекта
				_SendEvent.WaitOne(TimeToWait, false);
				TimeToWait = delayedQueue.Count > 0 ? 50 : 500;

				// если очередь непустая - вытаскиваем из очереди и отправляем объект
				while ((InQue.Count != 0) && (!SendThreadStop))
				{
					var el = InQue.Dequeue();
					Channel_SendObjectInternal(el);
					startPriorityTime = DateTime.Now;
				}

				var curTime = DateTime.Now - startPriorityTime;
				// вторая задачка - отправить отложенные сообщения
				while ((delayedQueue.Count != 0) && (!IsInResponceProcessing) && (curTime.TotalMilliseconds > 50))
				{
					var el = delayedQueue.Dequeue();
					Channel_SendObjectInternal(el);
				}
			}
		}

		/// <summary>
		/// Время ожидания ответа в синхронном режиме
		/// </summary>
		public int SyncTimeout
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return syncTimeout; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { syncTimeout = value; }
		}

		/// <summary>
		/// Посылает объект на другую сторону. Ожидание не производится. Объект добавляется в исходящую очередь
		/// канала.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Send(object obj)
		{
			_RespObjReceivedEvent.Reset();
			ObjContainer el;
			el = new ObjContainer();
			el.Obj = obj;
			el.ClientID = _ClientID;
			el.ToBeDelayed = IsInResponceProcessing;
			if (el.ToBeDelayed)
			{
				delayedQueue.Enqueue(el);
			}
			else
			{
				InQue.Enqueue(el);
			}
			_SendEvent.Set();
		}

		/// <summary>
		/// Передает объект и ждет ответ. В случае, когда ответ не пришел или не распознан как таковой, возвращает null
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public object SendSync(object obj)
		{
			_RespObjReceivedEvent.Reset();
			ObjContainer el;
			el = new ObjContainer();
			el.Obj = obj;
			el.ResponseRequired = true;
			el.ClientID = _ClientID;
			el.ToBeDelayed = IsInResponceProcessing;

			if (el.ToBeDelayed)
			{
				delayedQueue.Enqueue(el);
			}
			else
			{
				InQue.Enqueue(el);
			}

			_SendEvent.Set();
			// событие взводит любой входящий объект (и keep-alive), поэтому ждём ответ
			// именно на этот запрос - по ResponseID, пока не выйдет syncTimeout
			var until = DateTime.Now.AddMilliseconds(syncTimeout);
			bool res;
			do
			{
				res = _RespObjReceivedEvent.WaitOne(Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds), false);
				var resp = _RespObj;
				if (resp != null && resp.ResponseID == el.RequestID)
					return resp.Obj;
			} while (res);

			Add_AsyncMessage(MessageLevel.Error, "Ответ не получен в течение заданного времени: " + syncTimeout.ToString());
			return null;
		}

		/// <summary>
		/// Обрабатывает результат в случае прибытия фонового keep-alive объекта
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Channel_ConnectionAliveObjectReceived(object o)
		{
			var alive = o as ConnectionAliveObject;
			try
			{
				if (alive == null)
				{
					return false;
				}

				if (IsServer)
				{
					_ClientConnectWithKeepAlive = true;
					_ClientKeepConnectionAlivePeriodSec = alive.KeepConnectionAlivePeriodSec;
				}
				LastReceiveTime = DateTime.Now;
				_RespObjReceivedEvent.Set();
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, "Ошибка при обработке объекта - проверки соединения: " + e.Message);
			}
			return true;
		}

		/// <summary>
		/// Вызывается в случае получения объекта - запроса на соединение
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Channel_ConnectRequestArrived(object obj)
		{
			if (!IsServer)
			{
				return false;
			}

			try
			{
				var o = _RetObj.Obj as ConnRequestObject;
				if (o == null)
				{
					return false;
				}
				var server = _parent as Server;
				if (server.UsePasswordForClients == false)
				{
					var conf = new ConnConfirmedObject();
					conf.LoginOK = true;
					Send(conf);
					_ConnectProcessEndedEvent.Set();
					_ConnectionSuccessfull = true;
					return true;
				}
				var ret = new ConnConfirmedObject();
				ret.LoginOK = server.ValidateLogin(o.User, o.Password);
				Send(ret);
				if (!ret.LoginOK)
				{
					KillChannelAfter(3);
				}
				_ConnectionSuccessfull = ret.LoginOK;
				_ConnectProcessEndedEvent.Set();
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, "Ошибка при проверке пароля и логина: " + e.Message);
			}
			return true;
		}

		/// <summary>
		/// Вызывается в случае получения объекта - подтверждения соединения
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Channel_ConnectConfirmedArrived(object obj)
		{
			if (IsServer)
			{
				return false;
			}
			try
			{
				var conf = obj as ConnConfirmedObject;
				if (conf == null)
				{
					return false;
				}
				if (!conf.LoginOK)
				{
					Add_AsyncMessage(MessageLevel.Error, "Логин к серверу не пройден");
					Add_SyncMessage(-1, TcpAction.LoginFailed, "Логин к серверу не пройден");
					KillChannelAfter(2);
					_ConnectionSuccessfull = false;
					_ConnectProcessEndedEvent.Set();
					return true;
				}
				_ConnectionSuccessfull = true;
				_ConnectProcessEndedEvent.Set();
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, "Ошибка при обработке ответа на запрос соединения: " + e.Message);
			}
			return true;
		}

		/// <summary>
		/// Вызывыается в случае прибытия объекта - контейнера
		/// </summary>
		/// <param name="retVal">Возвращаемый данным локальным обработчиком объект или NULL, если объект не распознан</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Channel_ContainerObjectArrived(IChunkItem obj, out object retVal)
		{
			retVal = null;
			try
			{
				if (obj == null)
				{
					return false;
				}

				// это контейнер ??
				var cont_node = obj as ChunkContainer;
				if (cont_node != null)
				{
					// обработка семейства объектов - контейнеров :
					retVal = fileTransfer.ProcessChunk(cont_node);
					return true;
				}
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, "Ошибка при обработке объекта - контейнера: " + e.Message);
			}
			return false;
		}
		#endregion


		#region Работа в приемном потоке

		/// <summary>
		/// Признак - обработка входящего объекта выполняется
		/// (признак актуален только при получении объекта, который требует ответа)
		/// </summary>
		public bool IsInResponceProcessing
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return isInResponceProcessing;
			}
		}


		/// <summary>
		/// Обработка собранного объекта подсистемой TCP
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void ObjectContainerReceived()
		{
			try
			{
				try
				{
					var nodeCandidate = _RetObj.Obj as IChunkItem;
					object retObj;

					// на время обработки объекта, требующего ответа, исходящие сообщения
					// откладываются в отдельную очередь
					if (_RetObj.ResponseRequired)
					{
						isInResponceProcessing = true;
					}

					// Является тривиальным объектом для каждого из каналов?
					if (Channel_ConnectionAliveObjectReceived(_RetObj.Obj))
						return;
					// Клиент - запрос на стыковку
					if (Channel_ConnectRequestArrived(_RetObj.Obj))
						return;
					// Сервер - стыковка с клиентом подтверждена
					if (Channel_ConnectConfirmedArrived(_RetObj.Obj))
						return;
					// Сервер - объекты клиента, не прошедшего вход, не обрабатываются
					if (IsServer && !_ConnectionSuccessfull)
						return;

					if (ProcessPendingRpcRequest())
						return;

					retObj = null;
					if (ObjRx != null)
					{
						// здесь мы обработаем объекты - контейнеры, что предназначены для обмена нетривиальными объектами,
						// в частности файлами или потоками
						bool containerProcessed;
						containerProcessed = Channel_ContainerObjectArrived(nodeCandidate, out retObj);
						if (!(_RetObj.IsResponse | containerProcessed))
						{
							retObj = ObjRx(_ClientID, this._RetObj.Obj, _RetObj.ResponseRequired);
						}
					}

					if (_RetObj.IsResponse)
						_RespObj = _RetObj;
					_RespObjReceivedEvent.Set();

					// если требуется ответ
					if (_RetObj.ResponseRequired)
					{
						var objcont = new ObjContainer();
						objcont.Obj = retObj;
						objcont.ResponseRequired = false;
						objcont.IsResponse = true;
						objcont.ResponseID = _RetObj.RequestID;
						objcont.WithAsync = _RetObj.WithAsync;
						InQue.Enqueue(objcont);
						_SendEvent.Set();
					}
				}
				catch (Exception e)
				{
					Add_AsyncMessage(MessageLevel.Error, "Необработанная ошибка сети: " + e.Message);
				}
			}
			finally
			{
				isInResponceProcessing = false;
			}
		}

		/// <summary>
		/// Проверяет входящие объекты на предмет того, что это запрос на RPC вызов. Вызывает
		/// метод и отсылает результат исполнения обратно
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ProcessPendingRpcRequest()
		{
			var rpcObj = _RetObj.Obj as RpcObject;
			if (rpcObj == null)
			{
				return false;
			}

			// ответы здесь не обрабатываются
			if (rpcObj.IsResponse)
				return false;
			// это RPC - вызов
			var type = Type.GetType(rpcObj.ClassName, false);
			object obj = null;
			try
			{
				obj = typeResolver.ResolveType(rpcObj.ClassName);
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, e.Message);
			}
			var retRpcObj = new RpcObject();
			if (obj == null)
			{
				// входной объект неизвестен - другой стороне отошлем информацию о том, что объект
				// неизвестен
				Add_AsyncMessage(MessageLevel.Error, "Получен RPC для объекта, методы которого не могут быть вызваны - " +
						rpcObj.ClassName + " Проверьте, что на клиенте установлен обработчик SpcRpc. Необходимо наследование от ISpcRpc для объекта, методы которого вызываются удаленно.");
				retRpcObj.IsResponse = true;
				var outCont = new ObjContainer();
				outCont.Obj = retRpcObj;
				outCont.ResponseRequired = false;
				outCont.IsResponse = true;
				outCont.ResponseID = _RetObj.RequestID;
				retRpcObj.ErrMessage = "Входной объект неизвестен - " + rpcObj.ClassName +
						". Проверьте, что на клиенте установлен обработчик SpcRpc. Необходимо наследование от ISpcRpc для объекта, методы которого вызываются удаленно.";
				_RespObjReceivedEvent.Set();
				Channel_SendObjectInternal(outCont);
				return true;
			}

			// C помощью рефлекшн - выполняем спец. запрос от другого клиента
			string err;
			var iRes = ReflectionHelper.InvokeMethod(obj, rpcObj.MethodName, rpcObj.Args, out err);
			retRpcObj.Args = rpcObj.Args;
			retRpcObj.OutObject = iRes;
			retRpcObj.ErrMessage = err;
			retRpcObj.IsResponse = true;
			var outContainer = new ObjContainer();
			outContainer.Obj = retRpcObj;
			outContainer.ResponseRequired = false;
			outContainer.IsResponse = true;
			outContainer.ResponseID = _RetObj.RequestID;
			_RespObjReceivedEvent.Set();
			Channel_SendObjectInternal(outContainer);
			return true;
		}

		#endregion

		#region Работа с таймером

		/// <summary>
		/// Период проверки соединения в секундах
		/// </summary>
		private int UseKeepConnectionAlivePeriodSec
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (_parent == null)
				{
					return 0;
				}
				if (IsServer)
				{
					return _ClientKeepConnectionAlivePeriodSec;
				}
				return ((Client)_parent).KeepConnectionAlivePeriodSec;
			}
		}

		/// <summary>
		/// Признак проверки канала
		/// </summary>
		private bool UseConnectWithKeepAlive
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (_parent == null)
				{
					return false;
				}
				if (IsServer)
				{
					return _ClientConnectWithKeepAlive;
				}
				return ((Client)_parent).KeepConnectionAlive;
			}
		}

		/// <summary>
		/// Обработчик события срабатывания TCP - таймера. Таймер работает на прием и передачу !!!
		/// именно поэтому все временные интервалы контроля обработки данных и проверки того, 
		/// что связь установлена, измеряются именно от этого таймера. Пакет - проверка соединения
		/// отсылается в том случае, если в течение заданного интервала не отсылался
		/// пакет. Если пакеты не принимались в течение трехкратного интервала - соединение закрывается.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void TimerTick()
		{
			base.TimerTick();
			if (!UseConnectWithKeepAlive)
			{
				return;
			}
			var lstTx = DateTime.Now - LastSendTime;
			var lstRx = DateTime.Now - LastReceiveTime;

			if (lstTx.TotalSeconds > UseKeepConnectionAlivePeriodSec)
			{
				var o = new ConnectionAliveObject();
				if (!IsServer)
				{
					o.KeepConnectionAlivePeriodSec = ((Client)_parent).KeepConnectionAlivePeriodSec;
				}
				Send(o);
			}
			if (lstRx.TotalSeconds > UseKeepConnectionAlivePeriodSec * 3)
			{
				Close();
				Add_AsyncMessage(MessageLevel.Warning, "Закрываем соединение - удаленная сторона не прислала проверочное сообщение");
			}
		}
		#endregion

		/// <summary>
		/// Внутренний метод для отправки объектов по каналу
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Channel_SendObjectInternal(object obj)
		{
			try
			{
				var ser = BaseComm.CreateSerializer();
				var s = ser.Seriaize(obj);
				// Задача - определить объём в байтах и отослать его ПЕРВЫМИ 4 байтами, затем
				// - отослать весь набор байтов, представляющих сериализованный объект
				var len = s.Length;
				var bytes = BitConverter.GetBytes(len);
				var total = new byte[s.Length + 4];
				Array.Copy(bytes, 0, total, 0, 4);
				Array.Copy(s, 0, total, 4, s.Length);
				SendRawData(total);
			}
			catch (Exception e)
			{
				Add_AsyncMessage(MessageLevel.Error, "Невозможно отправить объект в канал: " + e.Message);
			}
		}

		/// <summary>
		/// Обработка приема данных по TCP - для потока приема данных
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void RxReset()
		{
			rxObjSize = 0;
			rxObjBytes = new MemoryStream();
			_RxObjSizeKnown = false;
			_RxBytes.Clear();
		}

		/// <summary>
		/// Обработка событий продвижения данных в сети (TCP)
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void DataReceived(byte[] data)
		{
			foreach (var b in data)
			{
				_RxBytes.Enqueue(b);
			}
			// один прием может содержать часть объекта или несколько объектов подряд
			while (true)
			{
				if (_RxBytes.Count < 4 && !_RxObjSizeKnown)
				{
					return;
				}
				if (!_RxObjSizeKnown)
				{
					var all = new byte[4];
					for (var i = 0; i < 4; i++)
					{
						all[i] = _RxBytes.Dequeue();
					}
					rxObjSize = BitConverter.ToInt32(all, 0);
					_RxObjSizeKnown = true;
				}
				if (_RxBytes.Count < rxObjSize)
				{
					return;
				}
				for (var i = 0; i < rxObjSize; i++)
				{
					rxObjBytes.WriteByte(_RxBytes.Dequeue());
				}
				rxObjBytes.Position = 0;
				var ser = BaseComm.CreateSerializer();
				object ret = null;
				try
				{
					ret = ser.Deserialize(rxObjBytes);
				}
				catch (Exception e)
				{
					Add_AsyncMessage(MessageLevel.Error, "Полный объём данных сформирован. Ошибка десериализации объекта - проверьте, что клиент - сервер - версии программного обеспечения к одному времени: " + e.Message);
				}
				_RetObj = ret as ObjContainer;
				ObjectContainerReceived();
				// байты следующего объекта остаются в очереди
				rxObjSize = 0;
				rxObjBytes = new MemoryStream();
				_RxObjSizeKnown = false;
			}
		}

		public delegate string LocFileNameGenDelegate(string name);
	}
}
