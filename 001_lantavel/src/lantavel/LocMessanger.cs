/*
 * Per-name message endpoint. Its constructor registers it with PostOffice and hooks its own
 * SafeQueue, so messages PostOffice delivers here are queued and then raised through MessageOut.
 * SendAsync stamps a MessContainer with this instance as its source and hands it to PostOffice,
 * which forwards it to the other registered messengers.
 */
using System;

using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using ZLib;

namespace lantavel
{
    public class LocMessanger : ILog
    {
        SafeQueue MessQue = new lantavel.SafeQueue();

        public event MessDel MessageOut
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls don't lose handlers.
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]add { messageOut += value; }
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]remove { messageOut -= value; }
        }

        MessDel messageOut;


        string nm;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocMessanger(string name)
        {
            nm =name;
           
            // Every constructed instance registers, including one made by the parameterless
            // constructor with a null name.
            PostOffice.AddMessager(this);
            MessQue.QueNotEmpyEvent += new MessDel(MessQue_QueNotEmpyEvent);



        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocMessanger()
            : this(null)
        {
          }


      public string Name
        {
          [MethodImpl(MethodImplOptions.NoInlining)]
          get { return nm; }
          [MethodImpl(MethodImplOptions.NoInlining)]
          set { nm = value; }
      }

        [MethodImpl(MethodImplOptions.NoInlining)]

        void MessQue_QueNotEmpyEvent(MessContainer b)
        {
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // the check and the call.
            var handler = messageOut;
            if (handler != null)
            {
                handler(b);
            }
        }






       [MethodImpl(MethodImplOptions.NoInlining)]
       internal void intPostMessage(MessContainer b)
       {
           MessQue.EnQue(b);
       }


       [MethodImpl(MethodImplOptions.NoInlining)]
       public void SendAsync(MessageLevel mcc, string mes)
         {
           // Setting SourceMessanger to this lets PostOffice skip delivering the message back to
           // its sender.
           MessContainer m = new MessContainer{_MessClass = mcc, Meessage = mes,  SourceMessanger = this};
            SendAsync(m);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void SendAsync(MessContainer m)
      {
            PostOffice.intPostMessage(m);
        }

       [MethodImpl(MethodImplOptions.NoInlining)]

       public override string ToString()
        {
            return "Name: " + Name;
        }



   }
}
