/*
 * Finds alternating turning points in a stream of values by feeding each sample into a long and a
 * short moving-average object and reporting when the order of their averages flips. The long
 * window is Factor and the short window is half of it, using integer division. Both objects are
 * rebuilt whenever Factor is set. lastExt holds the last reported turn, so a max can only follow a
 * min and a min can only follow a max.
 */
using System.Linq;
using System.Runtime.CompilerServices;

namespace lantavel
{
    public class ExtremeFinder
    {
        int _Factor;
        IMovingAverage _ShortAvgObj;
        IMovingAverage _LongAvgObj;

        /// <summary>
        /// Starts at min, so the first turn a new instance can report is a max.
        /// </summary>
        ExtremType lastExt;


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ExtremeFinder()
        {
            _Factor = 10;

            lastExt = ExtremType.min;
            // Assigning through the property is what creates both averaging objects. Without this
            // line they stay null, and the first IsExReady call throws.
            this.Factor = 10;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual bool IsExReady(double val, out ExtremType ext)
        {
            ext = ExtremType.none;
            _ShortAvgObj.AddSample(val);
            _LongAvgObj.AddSample(val);

            // A max is reported when the long average rises above the short one after a min. With
            // Factor 10 the windows are 10 and 5 samples.
            bool maxReached = lastExt == ExtremType.min && _LongAvgObj.Average > _ShortAvgObj.Average;
            if (maxReached)
            {
                lastExt = ExtremType.max;
                ext = lastExt;
                return true;
            }
            bool minReached = lastExt == ExtremType.max && _LongAvgObj.Average < _ShortAvgObj.Average;
            if (minReached)
            {
                lastExt = ExtremType.min;
                ext = lastExt;
                return true;
            }

            return false;
        }

        public virtual double ShortVal {  [MethodImplAttribute(MethodImplOptions.NoInlining)] get  {   return _ShortAvgObj.Average; }  }

        public virtual double LongVal {  [MethodImplAttribute(MethodImplOptions.NoInlining)] get  {  return _LongAvgObj.Average; }  }

        public virtual int Factor
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return _Factor; }
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set 
            {
                // Values below 3 are ignored, and the previous factor and averages stay in place.
                // A value of 3 gives windows of 3 and 1.
                if (value < 3) 
                    return;

                _Factor = value;
                // The new objects discard the samples gathered so far, but lastExt keeps its
                // state.
                this._LongAvgObj = new SimpleMovingAverage(value);
                this._ShortAvgObj = new SimpleMovingAverage(value / 2);
            }
        }
    }
}
