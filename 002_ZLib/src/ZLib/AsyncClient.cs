/*
 * Adds task-based connect and send to Client: connecting runs the blocking ConnectSync inside a
 * started task, and sending goes through the AsyncChannel that CreateChannel supplies.
 */
using System.Threading.Tasks;


namespace ZLib
{
	public class AsyncClient : Client
	{
		public AsyncClient()
		{
		}

		public AsyncClient(string host, int port) : base(host, port)
		{
		}

		protected override Channel CreateChannel()
		{
			AsyncChannel asyncChannel = new AsyncChannel(this);
			asyncChannel.ConnectionTimeout = ConnectionTimeout;
			return asyncChannel;
		}

		public async Task<bool> ConnectASync()
		{
			Task<bool> task = new Task<bool>(RunConnectSync);
			task.Start();
            return await task;
		}

        private bool RunConnectSync()
        {
            return ConnectSync();
        }

		public async Task<object> SendASync(object obj)
		{
			try
			{
				// The cast holds only while _ClientHandler came from CreateChannel; a failed send
				// is logged, the handler closed and null returned, so callers get null instead of
				// an exception.
				return await ((AsyncChannel)this._ClientHandler).SendASync(obj);
			}
			catch(System.Exception ex)
			{
				this.AddAsyncMessage(MessageLevel.Error, StringLookup.Messages.UIKKu3Vv8(11234) + ex.Message);
				this._ClientHandler.Close();
                return null;
			}
		}
	}
}
