/*
 * Wraps level-and-text messages in MessContainer objects and passes them through an AsyncQueue, so
 * NotEmpty is raised on the queue's background thread, not the caller's.
 */
namespace ZLib
{
    public class AsyncMessanger
    {
        AsyncQueue<MessContainer> Que;
        public event MessDel<MessContainer> NotEmpty;

        public AsyncMessanger() {
            Que=new AsyncQueue<MessContainer>();
            Que.QueNotEmpyEvent+=new MessDel<MessContainer>(Que_QueNotEmpyEvent);
        }
        void Que_QueNotEmpyEvent(MessContainer d)
        {
            // The queue has already removed d, so if nothing is subscribed to NotEmpty the message
            // is lost.
            if(NotEmpty!=null)NotEmpty(d);
        }
        public void AddMessage(MessageLevel ml,string mess) {
            MessContainer oc=new MessContainer
            {
                _MessClass=ml,
                Message=mess
            };
            Que.EnQue(oc);
        }
        public void AddMessage(MessContainer dm)
        {
            Que.EnQue(dm);
        }
    }
}
