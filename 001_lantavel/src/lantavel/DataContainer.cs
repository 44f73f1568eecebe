/*
 * Records one price quote (ask, bid, low, high, volume) with its symbol and tick details, and
 * DataContainer adds a SAR value. Clone makes a shallow copy, so Tag and Symbol are shared with
 * the original.
 */
using System;

namespace lantavel
{
  [Serializable]
  public class BaseDataContainer
  {
    public bool RealWithTicks;
    public string Symbol;
    public DateTime dt;
    public double ask;
    public double bid;
    public double low;
    public double high;
    public double volume;
    public double stoplevel;
    public object Tag;

    public int TickNumber;

    public BaseDataContainer()
    {
    }

    /// <summary>
    /// Passes zero for low, high and volume; Symbol, stoplevel and TickNumber keep their defaults.
    /// </summary>
    public BaseDataContainer(DateTime dt, double ask, double bid) : this(dt, ask, bid, 0, 0, 0)
    {
    }
    public BaseDataContainer Clone()
    {
      return (BaseDataContainer) MemberwiseClone();
    }
    public BaseDataContainer(DateTime dt, double ask, double bid, double low, double high, double volume)
    {
      this.dt = dt;
      this.ask = ask;
      this.bid = bid;
      this.low = low;
      this.high = high;
      this.volume = volume;
    }

    public override string ToString()
    {
      // "F5" prints five decimals, so 1.2345678 becomes "1.23457"; only ask is shown.
      return ask.ToString("F5");
    }
  }
  [Serializable]
  public class DataContainer : BaseDataContainer
  {
    public double SarValue;
  }
}
