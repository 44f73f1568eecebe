/*
 * Holds mutable trade-tracking state: the last point, a break point, and the operation, which the
 * constructor sets to Buy.
 */
using System;

namespace lantavel
{
  public class TradeStateObject
  {
    public TradeOpEx TradeOperations;

    public double Last_y;
    public int LastIndex;
    public DateTime Last_date_time;

    public DateTime time_object_created;

    public double BreakPointValue;
    public int BreakPointIndex;
    public int BreakPointTime;

    public TradeStateObject()
    {
      TradeOperations = TradeOpEx.Buy;
    }
  }
}
