/*
 * Serializable base for drawn objects, holding integer screen coordinates and a readiness flag
 * that starts false.
 */
using System;

namespace lantavel
{
    [Serializable()]
    public class GrControlObject 
    {
        public int screen_X;
        public int screen_Y;
        public bool ObjectReady;

        public GrControlObject()
        {
            ObjectReady = false;
        }
    }
}
