/*
 * Runs a subscriber callback on its own background thread. The caller stores the message and sets
 * _signal. The worker wakes, passes the inner payload to the callback, then sets _outEvent. For a
 * synchronous message the caller waits up to 500 ms for that reply and then continues.
 */
using System.Threading;
using System.Runtime.CompilerServices;


namespace lantavel
{
    public delegate void SinkDeleg(CustMessContainer m);

    public class DelegWrapper
    {
        public SinkDeleg del;
        public string Target;
        public string Source;

        /// <summary>
        /// _signal wakes the worker, and _outEvent reports back to the caller.
        /// </summary>
        AutoResetEvent _signal;
        AutoResetEvent _outEvent;
        Thread _tr;
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DelegWrapper(SinkDeleg d)
        {
            _signal = new AutoResetEvent(false);
            _outEvent = new AutoResetEvent(false);
            del = d;
            _tr = new Thread(innerThread);
            _tr.IsBackground = true;
            _tr.Start();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool DataCame(BaseMessageContainer dc)
        {
            _dc = dc;
            _signal.Set();
            if (dc.IsSync)
            {
                // The wait result is ignored, so the method returns true even when the callback is
                // still running after 500 ms.
                _outEvent.WaitOne(500, false);
            }
            return true;
        }

        /// <summary>
        /// This is the single slot the caller writes and the worker reads after it is signalled.
        /// </summary>
        BaseMessageContainer _dc;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void innerThread()
        {
            for (; ; )
            {
                // On a timeout the loop simply waits again. The thread never exits, but as a
                // background thread it does not keep the process alive.
                bool r = _signal.WaitOne(500, false);

                if (r)
                {
                    if (del != null)
                    {
                        del(this._dc._messCont);
                    }
                    // This is set even when del is null, so a synchronous sender is not held for
                    // the full timeout.
                    _outEvent.Set();
                }
            }
        }
    }
}
