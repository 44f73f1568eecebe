extern alias lv;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using lv::lantavel;
using Xunit;
using MessageLevel = ZLib.MessageLevel;

namespace Tests
{
    public class MessagingTests
    {
        [Fact]
        public void MessageReachesEveryOtherMessengerAndThePostOffice()
        {
            var a = new LocMessanger("a");
            var b = new LocMessanger("b");
            var c = new LocMessanger { Name = "c" };
            var got = new ConcurrentQueue<string>();
            a.MessageOut += m => got.Enqueue("a:" + m.Meessage);
            b.MessageOut += m => got.Enqueue("b:" + m.Meessage + ":" + m.SourceMessanger.Name + ":" + m._MessClass);
            c.MessageOut += m => got.Enqueue("c:" + m.Meessage);
            var posted = new ConcurrentQueue<string>();
            PostOffice.StaticSafeQueue.QueNotEmpyEvent += m => posted.Enqueue(m.Meessage);

            a.SendAsync(MessageLevel.Warning, "hello");
            PostOffice.PostStaticMessage(MessageLevel.Info, "static");
            Assert.True(Net.WaitFor(() => got.Count == 2 && posted.Contains("hello") && posted.Contains("static")));
            Assert.Equal(new[] { "b:hello:a:Warning", "c:hello" }, got.OrderBy(s => s));
            Assert.Equal("Name: b", b.ToString());
        }

        [Fact]
        public void HubChannelsReachTheirSinksSyncAndAsync()
        {
            string name = "hub-" + Guid.NewGuid();
            var got = new ConcurrentQueue<string>();
            Hub.AddSink(name, new DelegWrapper(m => got.Enqueue("1:" + m)));
            Hub.Get(name).AddSink(new DelegWrapper(m => got.Enqueue("2:" + m)));
            Assert.Contains(name, Hub.Names);

            Hub.Get(name).SendSync(new CustMessContainer { Code = 7, Message = "sync" });
            Assert.True(Net.WaitFor(() => got.Count == 2));
            Hub.Get(name).SendAsync(8, "async");
            Assert.True(Net.WaitFor(() => got.Count == 4));
            Assert.Equal(new[] { "1:async 8", "1:sync 7", "2:async 8", "2:sync 7" }, got.OrderBy(s => s));

            string other = "hub-" + Guid.NewGuid();
            Hub.Add(other);
            Assert.Throws<ArgumentException>(() => Hub.Add(other));
            Assert.Throws<KeyNotFoundException>(() => Hub.Get("no such hub"));

            // messages that come faster than the sink takes them all arrive, in order, and a sync
            // one returns once its own callback ran, not on the reply that an async one left
            var order = new ConcurrentQueue<int>();
            var direct = new DelegWrapper(m => { if (m.Code < 0) System.Threading.Thread.Sleep(200); order.Enqueue(m.Code); });
            for (int i = 0; i < 50; i++) direct.DataCame(new BaseMessageContainer { _messCont = new CustMessContainer { Code = i } });
            Assert.True(Net.WaitFor(() => order.Count == 50));
            Assert.Equal(Enumerable.Range(0, 50), order);
            direct.DataCame(new BaseMessageContainer { IsSync = true, _messCont = new CustMessContainer { Code = -1 } });
            Assert.Equal(-1, order.Last());
        }

        [Fact]
        public void SyncQueueAndSafeQueueDeliverInOrder()
        {
            var sync = new global::lantavel.SyncQueue<int>();
            var fromSync = new List<int>();
            sync.QueNotEmpyEvent += i => fromSync.Add(i);
            for (int i = 0; i < 20; i++) Assert.True(sync.SendSync(i));
            Assert.Equal(Enumerable.Range(0, 20), fromSync);
            sync.Dispose();

            // a handler slower than the 100 ms wait: the late confirmation of the first item does
            // not confirm the second
            var slow = new global::lantavel.SyncQueue<int>();
            slow.QueNotEmpyEvent += i => System.Threading.Thread.Sleep(300);
            Assert.False(slow.SendSync(1));
            System.Threading.Thread.Sleep(400);
            Assert.False(slow.SendSync(2));
            slow.Dispose();

            var safe = new SafeQueue();
            var fromSafe = new ConcurrentQueue<int>();
            safe.QueNotEmpyEvent += m => fromSafe.Enqueue(m.MessID);
            var sent = Enumerable.Range(0, 20).Select(i => new MessContainer()).ToList();
            sent.ForEach(safe.EnQue);
            Assert.True(Net.WaitFor(() => fromSafe.Count == 20));
            Assert.Equal(sent.Select(m => m.MessID), fromSafe);
            safe.Dispose();

            // a message posted before anyone listens waits without spinning, and goes out once a
            // listener subscribes
            var idle = new SafeQueue();
            var early = new MessContainer();
            idle.EnQue(early);
            Assert.True(Cpu.UsedWhileSleeping(600) < TimeSpan.FromMilliseconds(300));
            int got = 0;
            idle.QueNotEmpyEvent += m => got = m.MessID;
            Assert.True(Net.WaitFor(() => got == early.MessID));
            idle.Dispose();
        }
    }
}
