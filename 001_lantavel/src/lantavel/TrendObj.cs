/*
 * Holds a trend result for a symbol and time frame: its state, a strength shown as a percentage,
 * and its length in samples, plus a list of filtered data. Clone copies the scalar and inherited
 * fields only. filtered_array is not copied, so a clone's list is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace lantavel
{
    [Serializable]
    public class TrendObj : BaseOutObject
    {
        public states State;
        public double Strength;
        public int Length;

        public List<BaseDataContainer> filtered_array;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override BaseOutObject Clone()
        {
            return new TrendObj() { State = State, Strength = Strength, _TFrame = this._TFrame, 
                JustChanged = this.JustChanged, Length = Length, Symbol = this.Symbol };
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Strength uses one decimal place, so 12.345 prints as "12.3%" with the current
            // culture's separator.
            return State.ToString() + " " + Strength.ToString("F1") + "% " + Length.ToString();
        }
    }
}
