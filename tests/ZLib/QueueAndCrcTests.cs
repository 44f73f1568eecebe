using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZLib;

namespace Tests
{
    public class QueueAndCrcTests
    {
        [Fact]
        public void DecouplerRunsOffTheCallersThreadAfterTheDelay()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            int ranOn = 0;
            var done = new ManualResetEvent(false);
            var start = DateTime.Now;
            Decoupler<int>.Decouple(v => { ranOn = Thread.CurrentThread.ManagedThreadId + v; done.Set(); }, 0, 200);
            Assert.True(done.WaitOne(5000));
            Assert.True((DateTime.Now - start).TotalMilliseconds >= 190);
            Assert.NotEqual(caller, ranOn);
        }

        [Fact]
        public void DecouplerWithControlRunsOnTheControlsThread()
        {
            using (var ctl = new Control())
            {
                var handle = ctl.Handle;
                int ranOn = 0;
                string got = null;
                Decoupler<string>.Decouple(ctl, v => { ranOn = Thread.CurrentThread.ManagedThreadId; got = v; }, "x", 0);
                Assert.True(Net.WaitFor(() => { Application.DoEvents(); return got != null; }));
                Assert.Equal("x", got);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
            }
        }

        [Fact]
        public void QueuesDeliverInOrder()
        {
            var queue = new AsyncQueue<int>();
            var fromQueue = new ConcurrentQueue<int>();
            queue.QueNotEmpyEvent += i => fromQueue.Enqueue(i);
            var messenger = new AsyncMessanger();
            var fromMessenger = new ConcurrentQueue<string>();
            messenger.NotEmpty += m => fromMessenger.Enqueue(m.Message);
            for (int i = 0; i < 50; i++)
            {
                queue.EnQue(i);
                messenger.AddMessage(MessageLevel.Info, i.ToString());
            }
            Assert.True(Net.WaitFor(() => fromQueue.Count == 50 && fromMessenger.Count == 50));
            Assert.Equal(Enumerable.Range(0, 50), fromQueue);
            Assert.Equal(Enumerable.Range(0, 50).Select(i => i.ToString()), fromMessenger);
            queue.Dispose();

            // an item that nobody handles yet waits without spinning, and goes out once a
            // handler is attached
            var idle = new AsyncQueue<int>();
            idle.EnQue(7);
            Assert.True(Cpu.UsedWhileSleeping(600) < TimeSpan.FromMilliseconds(300));
            int late = 0;
            idle.QueNotEmpyEvent += i => late = i;
            Assert.True(Net.WaitFor(() => late == 7));
            idle.Dispose();

            var squeue = new SQueue();
            squeue.Enqueue(new ObjContainer { Obj = 1 });
            squeue.Enqueue(new ObjContainer { Obj = 2 });
            Assert.Equal(2, squeue.Count);
            Assert.Equal(1, squeue.Dequeue().Obj);
            Assert.Equal(2, squeue.Dequeue().Obj);
            Assert.Throws<InvalidOperationException>(() => squeue.Dequeue());
        }

        [Fact]
        public void Crc16CcittMatchesTheStandardCheckValues()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x31C3, new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.Zeros).ComputeChecksum(data));
            Assert.Equal(0x29B1, new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.NonZero1).ComputeChecksum(data));
            Assert.Equal(0xE5CC, new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.NonZero2).ComputeChecksum(data));
            Assert.Equal(new byte[] { 0x29, 0xB1 }, new Crc16Ccitt(Crc16Ccitt.InitialCrcValue.NonZero1).ComputeChecksumBytes(data));
        }
    }
}
