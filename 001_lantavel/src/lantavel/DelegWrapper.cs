/*
 * Runs a subscriber callback on its own background thread. The caller queues the message and sets
 * _signal. The worker wakes, passes each queued payload to the callback, then sets _outEvent. For a
 * synchronous message the caller waits up to 500 ms for that reply and then continues.
 */
using System;
using System.Collections.Generic;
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
            long ticket;
            lock (_dc)
            {
                _dc.Enqueue(dc);
                ticket = ++_posted;
            }
            _signal.Set();
            if (dc.IsSync)
            {
                // Waits until the worker has handled this very message; a reply left by an earlier
                // one only makes it look again. The result is ignored, so the method returns true
                // even when the callback is still running after 500 ms.
                DateTime end = DateTime.Now.AddMilliseconds(500);
                while (Interlocked.Read(ref _done) < ticket && DateTime.Now < end)
                    _outEvent.WaitOne(Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds), false);
            }
            return true;
        }

        /// <summary>
        /// The caller queues messages here and the worker takes them in order after it is
        /// signalled; _posted and _done count the messages queued and handled.
        /// </summary>
        Queue<BaseMessageContainer> _dc = new Queue<BaseMessageContainer>();
        long _posted, _done;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void innerThread()
        {
            for (; ; )
            {
                // On a timeout the loop simply waits again. The thread never exits, but as a
                // background thread it does not keep the process alive.
                bool r = _signal.WaitOne(500, false);

                while (r)
                {
                    BaseMessageContainer dc;
                    lock (_dc)
                    {
                        if (_dc.Count == 0)
                            break;
                        dc = _dc.Dequeue();
                    }
                    if (del != null)
                    {
                        del(dc._messCont);
                    }
                    // This is set even when del is null, so a synchronous sender is not held for
                    // the full timeout.
                    Interlocked.Increment(ref _done);
                    _outEvent.Set();
                }
            }
        }
    }
}
