/*
 * Passes items from callers to one background thread, which raises QueNotEmpyEvent for each item
 * in arrival order. A sender enqueues the item, wakes the worker through itemEnqueued and waits
 * briefly on itemProcessed, so SendSync reports whether the item was handled within the timeout.
 * The worker runs until Dispose sets the stop flag.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using ZLib;

namespace lantavel
{
    public  class SyncQueue<T> : IDisposable
    {
        private Queue<T> queue;
        private Thread workerThread;
        private bool stopped;

        public event MessDel<T> QueNotEmpyEvent;

        private AutoResetEvent itemEnqueued;
        private AutoResetEvent itemProcessed;

        /// <summary>
        /// Milliseconds that SendSync waits for the worker to confirm an item.
        /// </summary>
        private int sendTimeout;

        private object sendLock;
        private object processLock;


        public SyncQueue( )
        {
            this.stopped = false;

            this.itemEnqueued = new AutoResetEvent(false);
            this.itemProcessed = new AutoResetEvent(false);

            this.sendTimeout = 100;
            this.sendLock = new object();

            this.processLock = new object();

            this.queue = new Queue<T>();
            this.workerThread = new Thread(new ThreadStart(this.ProcessQueue));



            this.workerThread.IsBackground = true;

            this.workerThread.Start();
        }

        public bool SendSync( T obj )
        {
            bool signaled;
            lock (this.sendLock)
            {
                try
                {
                    // A signal left by an item that an earlier, timed-out sender queued is cleared,
                    // and the worker signals only once the queue is empty, so the wait ends when
                    // this item has been handled.
                    lock (this.queue)
                    {
                        this.itemProcessed.Reset();
                        this.queue.Enqueue(obj);
                    }

                    this.itemEnqueued.Set();

                    // Returns false on timeout, but the item stays queued and may still be handled
                    // later.
                    signaled = this.itemProcessed.WaitOne(this.sendTimeout,false);
                    return signaled;
                }
                catch
                {
                }
            }
            return false;
        }

        private void ProcessQueue()
        {
            T item = default(T);
            while (!this.stopped)
            {
                try
                {
                    // The result of the wait is not used: the queue is drained whether or not the
                    // wait timed out, and the stop flag is checked again at least once a second.
                    bool signaled = itemEnqueued.WaitOne(1000, false);
                    lock (processLock)
                    {
                        while (queue.Count > 0)
                        {
                            lock (queue) item = queue.Dequeue();
                            if (QueNotEmpyEvent != null)
                            {
                                // The handler runs on the worker thread. If it throws, this item
                                // is never confirmed and the rest of the queue waits for the next
                                // wake-up.
                                QueNotEmpyEvent(item);
                            }

                            lock (queue)
                                if (queue.Count == 0)
                                    itemProcessed.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    string msg = null;
                    if (item != null)
                        try
                        {
                            msg = item.ToString();
                        }
                        catch (Exception) {
                            msg = "error in catching exception";            
                        }
                    BaseComm.AddStaticDiagMess(MessageLevel.Error, "SyncQueue: " + msg + ": " + ex.Message);

                }
            }
        }

        public void Dispose()
        {
            // Setting the event wakes the worker so it sees the stop flag without waiting out its
            // one-second timeout.
            this.stopped = true;
            this.itemEnqueued.Set();
            Thread.Sleep(50);
            if (this.workerThread != null)
            {
                try
                {
                    this.workerThread.Join(3000);
                }
                catch
                {
                    this.workerThread.Abort();
                }
                finally
                {
                    this.workerThread = null;
                }
            }
            this.itemEnqueued.Close();
            this.itemProcessed.Close();
            
        }
    }
}
