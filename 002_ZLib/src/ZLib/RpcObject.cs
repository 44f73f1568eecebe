namespace ZLib
{
	public class RpcObject
	{


		/// <summary>
		/// Сообщение об ошибке
		/// </summary>
		public string ErrMessage;

		/// <summary>
		/// Имя вызываемого метода
		/// </summary>
		public string MethodName;

		/// <summary>
		/// Имя класса вызываемого метода
		/// </summary>
		public string ClassName;

		/// <summary>
		/// Аргументы метода
		/// </summary>
		public object[] Args;

		/// <summary>
		/// Объект-результат выполнения метода
		/// </summary>
		public object OutObject;

		/// <summary>
		/// Признак, что получен RPC-ответ
		/// </summary>
		public bool IsResponse;






		public RpcObject()
		{
			this.ErrMessage = null;
		}


	}
}
