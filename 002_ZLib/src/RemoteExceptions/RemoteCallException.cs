/*
 * Exception carrying the failed remote method's name and whether any response arrived.
 */
using System;

namespace RemoteExceptions
{
	[Serializable]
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
