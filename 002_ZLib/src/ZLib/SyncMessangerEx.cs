using System;
using lantavel;

namespace ZLib
{
    /// <summary>
    /// Relays each action message to MessEvent on the queue's background thread, and tells the
    /// sender whether the message was handled within the queue's wait.
    /// </summary>
    public class SyncMessangerEx
    {
        SyncQueue<SyncMessContainer> Que;
        public event Action<int, TcpAction, string> MessEvent;

        public SyncMessangerEx()
        {
            Que = new SyncQueue<SyncMessContainer>();
            Que.QueNotEmpyEvent += new MessDel<SyncMessContainer>(Que_QueNotEmpyEvent);
        }
        void Que_QueNotEmpyEvent(SyncMessContainer d)
        {
            if (MessEvent != null) MessEvent(d.ClientID, (TcpAction)d.int_mess, d.Message);
        }
        public bool AddMessage(int clientId, TcpAction action, string mess)
        {
            SyncMessContainer mc = new SyncMessContainer
            {
                ClientID = clientId,
                int_mess = (int)action,
                Message = mess
            };
            return Que.SendSync(mc);
        }
    }
}
