/*
 * Queue of ObjContainer objects guarded by the instance's own monitor, so Enqueue, Dequeue and
 * Count can be called from several threads.
 */
using System.Collections.Generic;
using System.Threading;

namespace ZLib
{
	 public class SQueue
	 {
		 Queue<ObjContainer> osQue;
		 public void Enqueue(ObjContainer obj){
         Monitor.Enter(this);
         osQue.Enqueue(obj);
         Monitor.Exit(this);
		 }
		 public ObjContainer Dequeue() {
         Monitor.Enter(this);
         try {
			  // Queue<T>.Dequeue throws on an empty queue; the finally still releases the monitor.
			  return osQue.Dequeue();
         } finally {
         Monitor.Exit(this);
         }
		 }
		 public int Count {
			 get {
           Monitor.Enter(this);
				int r=osQue.Count;
           Monitor.Exit(this);
				return r;
			 }
		 }
		 public SQueue() {
			  osQue=new Queue<ObjContainer>();
		 }
	 }
}
