using System;
using System.Windows.Forms;

namespace ZLib
{
	/// <summary>
	/// Класс-обертка для расцепления некоторой полезной нагрузки (делегата) от вызывателя.
	/// Осуществляется создание фоновых ожидающих потоков в количестве,
	/// равном количеству сделанных запросов к процедуре.
	/// </summary>
	public class Decoupler<T>
	{


		/// <summary>
		/// Метод выполнения расцепления. Вызов процедуры отдается на выполнение в параллельный поток
		/// </summary>
		/// <param name="exec_del">Процедура</param>
		/// <param name="obj">Передаваемый в процедуру объект</param>
		/// <param name="Delay">Задержка запуска процедуры</param>
		public static void Decouple(Action<T> exec_del, T obj, int Delay)
		{
			DecoupleWorker<T> decoupled = new DecoupleWorker<T>();
			decoupled.Start(exec_del, obj, Delay);
		}


		/// <summary>
		/// Вариант метода выполнения расцепления(когда требуется использование Invoke/BeginInvoke)
		/// </summary>
		/// <param name="exec_del">Процедура</param>
		/// <param name="obj">Передаваемый в процедуру объект</param>
		/// <param name="Delay">Задержка запуска процедуры</param>
		/// <param name="ctl">Объект типа Control, предоставляющий интерфейс ICyncInvoke</param>
		public static void Decouple(Control ctl, Action<T> exec_del, T obj, int Delay)
		{
			DecoupleWorker<T> decoupled = new DecoupleWorker<T>(ctl);
			decoupled.Start(exec_del, obj, Delay);
		}


		class DecoupleWorker<T2>
		{

			private int delay;
			private T2 argument;
			private Action<T2> action;
			private Control control;


			public DecoupleWorker()
				: this(null) { }


			public DecoupleWorker(Control pCtl)
			{
				control = pCtl;
			}


			/// <summary>
			/// Запуск процедры в отдельном потоке. Восстановление из Invoke, если возможно.
			/// Декумент функции делегируется дальше.
			/// </summary>
			/// <param name="exec_del">Вызываемый делегат</param>
			/// <param name="obj">Передаваемый объект</param>
			/// <param name="d">задержка перед запуском</param>
			public void Start(Action<T2> exec_del, T2 obj, int d)
			{
				delay = d;
				argument = obj;
				action = exec_del;
				StartThread();
			}

			/// <summary>
			/// Метод запуска процедуры в отдельном потоке.
			/// </summary>
			public void StartThread()
			{
				var th = new System.Threading.Thread(this.Run);
				th.IsBackground = true;
				th.Start();
			}

			/// <summary>
			/// Метод запускает вызов делегата и в области пересечения потоков
			/// осуществляет синхронизацию.
			/// </summary>
			private void Run()
			{
				// задержка перед запуском
				if (delay > 0)
					System.Threading.Thread.Sleep(delay);

				// если нет объекта синхронизации - вызовем из текущего потока (может
				// быть неправильно сразу)
				if (control == null)
				{
					action(argument);
				}
				else
				{
					// владелец есть - попросим его обработать синхронизацию.
					control.Invoke(
						// Вызываемый делегат
						new Action(InvokeAction));
				}

			}

			/// <summary>
			/// Метод, инициализирующий процедуру. Происходит в основном потоке владельца.
			/// </summary>
			private void InvokeAction()
			{
				action(argument);
			}

		}


	}
}
