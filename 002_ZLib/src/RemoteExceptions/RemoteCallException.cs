using System;

namespace RemoteExceptions
{
	internal class RemoteCallException : Exception
	{


		public string MethodName;
		public bool IsNoResponse;


		public RemoteCallException(string message)
			: base(message)
		{

		}


	}
}
