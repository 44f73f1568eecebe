using System;

namespace lantavel
{
    /// <summary>
    /// A turning point of a price series: its kind, time, value, position and tick number.
    /// </summary>
    public class Extremum
    {
        public ExtremType _et;
        public DateTime _dt;
        public double Val;
        public int Index;
        public int TickNumber;
    }
}
