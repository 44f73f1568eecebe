/*
 * A display line with two time markers and a status that moves from None to Complete.
 */
using System;


namespace lantavel
{
    public class CycleObject : DispLine
    {
        public DateTime first_max;
        public DateTime second_extremum;
        public CStatus stat;

        public enum CStatus { None = 0, LineStarted, waintingFirstLine, waitingSecondLine, Complete };
    }
}
