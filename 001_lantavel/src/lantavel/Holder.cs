/*
 * Provides named message channels kept in a static registry. Each Holder owns a list of subscriber
 * wrappers and a queue. Sending wraps the payload in an envelope with a random id and a sync flag,
 * then hands the envelope to the queue. The Holder answers the queue's not-empty event by passing
 * the envelope to every wrapper in turn. Synchronous and asynchronous sends differ only in that
 * flag, which makes each wrapper wait up to 500 ms. Hub.Add requires a new name, while Hub.AddSink
 * creates a channel on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ZLib;

namespace lantavel
{
    public class CustMessContainer
    {
        public int Code;
        public string Message;
        public object Tag;
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // A null Message concatenates as empty, giving for example " 5".
            return Message + " " + Code.ToString();
        }
    }

    public class BaseMessageContainer
    {
        public int MessID;
        public bool IsSync;
        public CustMessContainer _messCont;
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public BaseMessageContainer()
        {
            // Ids come from one shared Random, so two envelopes can receive the same id.
            MessID = Holder.rnd.Next();
        }
    }

    public class Holder
    {
        public string _Name;
        List<DelegWrapper> _DelWraps;
        SyncQueue<BaseMessageContainer> _queue;
        internal static Random rnd = new Random();
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public Holder(string name)
        {
            _DelWraps = new List<DelegWrapper>();
            _Name = name;
            _queue = new SyncQueue<BaseMessageContainer>();
            // This subscription is the only path from the queue to the subscribers.
            _queue.QueNotEmpyEvent += new MessDel<BaseMessageContainer>(_queue_QueNotEmpyEvent);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        void _queue_QueNotEmpyEvent(BaseMessageContainer dc)
        {
            // Wrappers are called one after another. For a synchronous message each may block up
            // to 500 ms, so three slow subscribers can hold the sender about 1.5 s.
            foreach (DelegWrapper dw in _DelWraps)
            {
                dw.DataCame(dc);
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddSink(DelegWrapper dw)
        {
            _DelWraps.Add(dw);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SendSync(CustMessContainer ms)
        {
            BaseMessageContainer bmc = new BaseMessageContainer() { _messCont = ms, IsSync = true };
            _queue.SendSync(bmc);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SendAsync(int code, string mess)
        {
            CustMessContainer bmc = new CustMessContainer() { Code = code, Message = mess };

            SendAsync(bmc);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void SendAsync(CustMessContainer ms)
        {
            BaseMessageContainer bmc = new BaseMessageContainer() { _messCont = ms, IsSync = false };
            // Only IsSync differs from SendSync; both methods hand the envelope to the queue the
            // same way.
            _queue.SendSync(bmc);
        }
    }

    public class Hub
    {
        /// <summary>
        /// This registry is process-wide and keyed by name with the default case-sensitive
        /// comparer.
        /// </summary>
        static Dictionary<string, Holder> holders = new Dictionary<string, Holder>();

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void Add(string Name)
        {
            // Throws ArgumentException if the name is already registered.
            holders.Add(Name, new Holder(Name));
        }

        public static string[] Names
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return holders.Keys.ToArray();
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static Holder Get(string name)
        {
            // Throws KeyNotFoundException for an unknown name.
            return holders[name];
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void AddSink(string name, DelegWrapper dw)
        {
            Holder h = null;
            // Creates the channel on demand, so subscribers can register before any Add. A later
            // Add with the same name then throws.
            if (!holders.ContainsKey(name))
            {
                h = new Holder(name);
                holders.Add(name, h);
            }
            else
            {
                h = holders[name];
            }

            h.AddSink(dw);
        }
    }
}
