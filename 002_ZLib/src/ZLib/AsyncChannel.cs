using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using lantavel;

namespace ZLib
{
	/// <summary>
	/// Класс реализует канал передачи данных.
	/// Отправление данных осуществляется с установлением обратной связи,
	/// прием происходит асинхронным образом. При истечении таймаута ожидаемого
	/// ответа, если удаленный объект выбрасывает исключение или вообще
	/// ничего не передает скинуть контекст вызова - поэтому этот класс
	/// создавать только в одном экземпляре и ObjectReceived расцеплять.
	/// </summary>
	public class AsyncChannel : Channel
	{

		List<ObjContainerHolder> receivedResponses;
		PeriodTimer garbageTimer;

		/// <summary>
		/// Конструктор по умолчанию - обычно не используется
		/// </summary>
		/// <param name="parent">владелец</param>
		public AsyncChannel(BaseComm parent)
			: this(null, parent)
		{ }

		/// <summary>
		/// Конструктор канала на базе имеющегося соединения
		/// </summary>
		/// <param name="Sock">имеющееся соединение</param>
		/// <param name="parent">владелец</param>
		public AsyncChannel(TcpClient Sock, BaseComm parent)
			: base(Sock, parent)
		{
			receivedResponses = new List<ObjContainerHolder>();
			garbageTimer = new PeriodTimer(5000);
		}

		/// <summary>
		/// Метод, вызываемый при получении пакета данных.
		/// Проверяет асинхронное соединение, запускает сбор мусора
		/// </summary>
		protected override void ObjectContainerReceived()
		{
			if (_RetObj.WithAsync && _RetObj.IsResponse)
			{
				// список разделяют поток приема и все ожидающие вызовы SendASync
				lock (receivedResponses)
				{
					checkForGarbage();

					receivedResponses.Add(new ObjContainerHolder(_RetObj));
				}
			}
			base.ObjectContainerReceived();
		}

		/// <summary>
		/// Метод осуществляет сбор накопившегося мусора в полученых ответных
		/// пакетах. Слишком старые пакеты удаляются
		/// </summary>
		private void checkForGarbage()
		{
			if (!garbageTimer.Now)
				return;

			// удаление старых и бесконтактных запросов
			List<ObjContainerHolder> ls = new List<ObjContainerHolder>();
			foreach (ObjContainerHolder holder in receivedResponses)
			{
				if ((DateTime.Now - holder.ReceivedAt).TotalSeconds > 60)
				{
					ls.Add(holder);
				}
			}
			// останется удалить из основного списка
			foreach (ObjContainerHolder holder in ls)
			{
				receivedResponses.Remove(holder);
			}
		}

		/// <summary>
		/// Основной метод класса
		/// </summary>
		/// <param name="obj">передаваемый объект</param>
		/// <returns>результат выполнения вызванного метода</returns>
		public async Task<object> SendASync(object obj)
		{
			// если пытается зайти в ObjectReceived - то ошибка; асинхронка так не работает!
			if (IsInResponceProcessing)
				throw new Exception("Invalid usage of asynchronius invoke");

			Task<object> task = new Task<object>(() =>
			{
				_RespObjReceivedEvent.Reset();

				// сообразим ролик и пошлем
				ObjContainer oc = new ObjContainer();
				oc.Obj = obj;
				oc.ResponseRequired = true;
				oc.ClientID = _ClientID;
				oc.WithAsync = true;

				InQue.Enqueue(oc);
				_SendEvent.Set();

				// сигнал общий для всех вызовов и мог достаться другому: после ожидания
				// ответ ищется в списке, и только если его нет по истечении SyncTimeout - null
				DateTime until = DateTime.Now.AddMilliseconds(SyncTimeout);
				while (true)
				{
					bool signalled = _RespObjReceivedEvent.WaitOne(Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds), false);
					lock (receivedResponses)
					{
						for (int i = receivedResponses.Count - 1; i > -1; i--)
						{
							if (receivedResponses[i]._ObjContainer.ResponseID == oc.RequestID)
							{
								object ret = receivedResponses[i]._ObjContainer.Obj;
								receivedResponses.RemoveAt(i);
								return ret;
							}
						}
					}
					if (!signalled || DateTime.Now >= until)
						return null;
				}
			}
		);
			task.Start();
			return await task;

		}
	}
}
