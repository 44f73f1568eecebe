using System;

namespace lantavel
{
    /// <summary>
    /// Base of analysis results for one symbol and time frame.
    /// </summary>
    [Serializable]
    public class BaseOutObject
    {
        public TimeFrameEx _TFrame;
        public bool JustChanged;
        public string Symbol;

        public virtual BaseOutObject Clone()
        {
            return (BaseOutObject)MemberwiseClone();
        }
    }
}
