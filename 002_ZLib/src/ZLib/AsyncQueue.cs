/*
 * Hands items from any producer thread to one background thread, which raises QueNotEmpyEvent for
 * each item in FIFO order. EnQue adds under the sync lock and sets an auto-reset signal, and the
 * worker then drains the queue while a handler is attached. The thread starts on the first EnQue,
 * and Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace ZLib {
    public class AsyncQueue<T>:IDisposable {
        Queue<T> _Queue;
        Thread thr;
        bool FinalizeThr;
        public event MessDel<T> QueNotEmpyEvent;
        bool ThreadRunning;
        AutoResetEvent sig_;
        object sync;
        object sync_Evt;

        public AsyncQueue() {
            FinalizeThr = false;
            ThreadRunning=false;
            sig_ = new AutoResetEvent(false);
            sync=new object();
            sync_Evt = new object();
            _Queue = new Queue<T>();
            thr = new Thread(new ThreadStart(this.Main));
            thr.IsBackground = true;
            
        }

        /// <summary>
        /// ThreadRunning is set inside the lock, so only the first caller starts the thread.
        /// </summary>
        public void EnQue(T obj) {
            lock(sync) {
                try {
                    if(!ThreadRunning) {
                        thr.Start();
                        ThreadRunning=true;
                    }
                    _Queue.Enqueue(obj);
                    sig_.Set();
                }
                catch { }
            }
        }

        private void Main() {
            T o = default(T);
            while(!FinalizeThr) {
                try {
                    // The one-second timeout lets the loop recheck FinalizeThr and pick up items
                    // left queued while no handler was attached.
                    sig_.WaitOne(1000, false);
                    lock(sync_Evt) {
                    // With no subscriber, items stay queued until a handler is attached; the loop
                    // then waits again instead of spinning.
                    while(_Queue.Count>0 && QueNotEmpyEvent!=null) {
                        if(QueNotEmpyEvent!=null) {
                            // Only Dequeue holds sync, so a slow handler does not block producers
                            // in EnQue.
                            lock(sync) o=_Queue.Dequeue();
                            QueNotEmpyEvent(o);
                        }
                    }//while
                    } 
                }
                catch(Exception ) {
                    string str = null;
                    if(o!=null) {
                        try { str = o.ToString(); }
                        catch(Exception) { str="AsyncQueue has an object containig inverlid string"; }
                    }
                }                //try
            }//thread


        }  //main

        public void Dispose() {
            FinalizeThr=true;
            // Wakes the worker at once so it sees FinalizeThr, and Join below waits at most three
            // seconds.
            sig_.Set();
            Thread.Sleep(50);
            if(thr!=null) {
                try {
                    thr.Join(3000);
                } catch {
                    thr.Abort();
                }finally {
                    thr=null;
                }
            }
            sig_.Close();
        }
    }
}
