/*
 * Hands queued messages to subscribers on one background thread. EnQue starts the thread on its
 * first call, appends the message and signals an auto-reset event. The worker wakes, drains the
 * queue through the QueNotEmpyEvent delegate, then waits again. Dispose raises the stop flag and
 * signals the event so the worker can leave its loop. MessContainer is the message type, carrying
 * a level, text, source and a random ID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZLib;

namespace lantavel
{
    public delegate void MessDel(MessContainer m);

    public class SafeQueue:IDisposable
    {
        Queue<MessContainer> mDataQue;
        Thread mThread;
        bool mStop = false;
        MessDel mListeners = null;
        bool mIsRunning = false;
        /// <summary>
        /// Auto-reset: several Set calls made before the worker waits collapse into one wake-up,
        /// which is why the worker empties the whole queue each time it wakes.
        /// </summary>
        AutoResetEvent mDataHere = new AutoResetEvent(false);
        object obj_lock = new object();
        object obj_lock_thread = new object();


        public event MessDel QueNotEmpyEvent
        {
            add
            {
                lock (this)
                {
                    mListeners += value;
                }
                // Messages queued while nobody listened are delivered now.
                mDataHere.Set();
            }
            remove
            {
                lock (this)
                {
                    mListeners -= value;
                }
            }
        }

        public SafeQueue()
        {
            mDataQue = new Queue<MessContainer>();
            mThread = new Thread(ThreadWork);
            mThread.IsBackground = true;
        }
    

        public void EnQue(MessContainer obj)
        {
            lock (obj_lock)
            {

                try
                {
                    // The thread is started lazily and only once, under obj_lock, so two first
                    // callers cannot both call Start.
                    if (mIsRunning == false)
                    {
                        mThread.Start();
                        mIsRunning = true;
                    }
                    mDataQue.Enqueue(obj);
                    mDataHere.Set();
                }
                catch
                {
                }

            }
        }

        private void ThreadWork()
        {
            MessContainer mc = null;
            while (mStop == false)
            {
                try
                {
                    mDataHere.WaitOne();
                    lock (obj_lock_thread)
                    {

                        // With no listener the messages stay queued and the worker waits again.
                        while (mDataQue.Count > 0 && mListeners != null)
                        {
                            if (mListeners != null)
                            {
                                lock (obj_lock) mc = mDataQue.Dequeue();
                                
                                mListeners(mc);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception from a listener ends the current drain; messages still in the
                    // queue stay there until the next signal wakes the worker.
                    string sdg=null;
                    if (mc != null)
                    {
                        try
                        {
                            sdg = mc.ToString();
                        }
                        catch (Exception e1)
                        {
                            sdg="ToString() init error";
                        }
                    }
                    BaseComm.AddStaticDiagMess(MessageLevel.Error, "SafeQueue: " + sdg + ": " + e.Message);
                }
            }

        }

        // Остановка потока, закрытие всех входных данных      
        public void Dispose()
        {
            mStop = true;
            // Wakes the worker if it is blocked in WaitOne so it can see mStop and exit; the Join
            // below waits up to three seconds for that.
            mDataHere.Set();
            Thread.Sleep(50);
            if (mThread != null)
            {

                try
                {
                    mThread.Join(3 * 1000);
                }
                catch
                {
                    mThread.Abort();
                }
                finally
                {
                    mThread = null;
                }
            }
        }
    }

    public class MessContainer
    {
        private static Random _rand = new Random();

        public MessageLevel _MessClass;
        public string Meessage;
        public LocMessanger SourceMessanger;
        public object Tag;
        public int MessID;

        public MessContainer()
        {
            // Random.Next returns a non-negative value; IDs are not checked for uniqueness.
            MessID = _rand.Next(); 
        }

        public override string ToString()
        {
            // Reads SourceMessanger.Name, so a container with no source throws here; the worker's
            // catch block wraps this call in its own try.
            return _MessClass.ToString() + ":\n" + Meessage + "\nsource:" + SourceMessanger.Name;
        }
    }
}
