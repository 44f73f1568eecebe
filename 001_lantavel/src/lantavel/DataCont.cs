/*
 * Holds one time-stamped value per bar together with its display colour, high/low/open/close
 * prices and an ordinal number. It also defines working containers that pair such a bar with short
 * and long averages and the last extremum found. The constructor marks the four prices as unset.
 * Clone is a memberwise copy. Every field is a value type, so the copy is fully independent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace lantavel
{
    public class DataCont
    {
        /// <summary>
        /// Время
        /// </summary>
        public DateTime dt;
        /// <summary>
        /// Данное при этом времени
        /// </summary>
        public double val;
        /// <summary>
        /// Цвет отображения в окне
        /// </summary>
        public Color color;

        public double High;

        public double Low;

        public double Open;

        public double Close;

        public long UniqueOrdinalNumber;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DataCont()
        {
            // The prices start at double.MinValue rather than 0, so a zero price stays
            // distinguishable from one never assigned. An unset price prints as a huge negative
            // number in ToString.
            this.High = double.MinValue;
            this.Low = double.MinValue;
            this.Open = double.MinValue;
            this.Close = double.MinValue;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Note that the H= label prints val, while High appears under Hi=.
            return dt.ToString("dd.MM.yyyy_HH:mm:ss") + " H=" + val.ToString("0.0000")
                + " Hi=" + High.ToString("0.0000") + " L=" + Low.ToString("0.0000")
                + " O=" + Open.ToString("0.0000") + " C=" + Close.ToString("0.0000");
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual DataCont Clone()
        {
            return (DataCont)this.MemberwiseClone();
        }


    }

    public class TempDataContBase
    {
        public DataCont dc;
    }

    public class TempDataCont: TempDataContBase
    {
        public TempDataCont()
        {
            // DateTime.MinValue in LastExtremumTime means no extremum has been recorded yet.
            ex = ExtremType.none;
            LastExtremumTime = DateTime.MinValue;
        }
        public double AvgLong;

        public double AvgShort;

        public ExtremType ex;

        public DateTime LastExtremumTime;
        
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Only the extremum kind is printed, for example "none".
            return ex.ToString();
        }
    }

    public class ChanDataCont : TempDataContBase
    {
    }
}
