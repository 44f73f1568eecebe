/*
 * Static hub that every LocMessanger registers with. intPostMessage puts a message into the shared
 * static queue and then passes it to each registered messenger whose hash code differs from the
 * source's. PostStaticMessage only fills the static queue and reaches no messenger.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using lantavel;
using ZLib;

namespace lantavel
{ 
  public class PostOffice
    {
        /// <summary>
        /// Entries stay in registration order, and the code here only ever adds to this list.
        /// </summary>
        static List<messenger> MessengerCont = new List<messenger>();

       [MethodImpl(MethodImplOptions.NoInlining)]
      private PostOffice() { }

       static SafeQueue StaticQue = new SafeQueue();



       [MethodImpl(MethodImplOptions.NoInlining)]

       public static void PostStaticMessage(MessageLevel mtype, string txt)
       {
            // No SourceMessanger is set here, unlike in LocMessanger.SendAsync.
            MessContainer m = new MessContainer{_MessClass = mtype, Meessage = txt};

            StaticQue.EnQue(m);
       }

       [MethodImpl(MethodImplOptions.NoInlining)]

       public static void PostStaticMessage( MessContainer mc)
        {
            StaticQue.EnQue(mc);
      }

       public static SafeQueue StaticSafeQueue

       {
           [MethodImpl(MethodImplOptions.NoInlining)]

           get { return StaticQue; }
       }



       [MethodImpl(MethodImplOptions.NoInlining)]
       public static void AddMessager(LocMessanger m)
       {
           messenger lm = new messenger(){msn= m};
           MessengerCont.Add(lm);
       }

       class messenger

        {
            public LocMessanger msn;
       }


       [MethodImpl(MethodImplOptions.NoInlining)]

       internal static void intPostMessage(MessContainer b)
       {
           StaticQue.EnQue(b);

           for (int i = 0; i < MessengerCont.Count; i++)
           {
               messenger msn = MessengerCont[i];
               // Matching on hash code skips the messenger that sent the message, so a sender
               // doesn't receive its own post.
               if (msn.msn.GetHashCode() != b.SourceMessanger.GetHashCode())
               {
                   msn.msn.intPostMessage(b);
               }
           }
       }
}
}
