/*
 * Limits how often an action runs: Now returns true at most once per MsPeriod milliseconds and
 * records that moment. The first check is always true because LastTime starts at MinValue.
 */
using System;

namespace lantavel
{
  /// <remarks>
  /// Класс позволяет регулировать частоту каких-либо действий<br/>
  /// Может использоваться, например, для вывода в консоль отладочной информации раз в секунду
  /// </remarks>
  public class PeriodTimer
  {
    private int _MsPeriod;

    private DateTime LastTime;

    public PeriodTimer() : this(500)
    {
    }

    public PeriodTimer(int Prd)
    {
      _MsPeriod = 500;
      LastTime = DateTime.MinValue;
      _MsPeriod = Prd;
    }

    public int MsPeriod
    {
      get { return _MsPeriod; }
      set { _MsPeriod = value; }
    }

    public bool Now
    {
      get
      {
        bool Result;
        TimeSpan ts = DateTime.Now - LastTime;
        if (ts.TotalMilliseconds < _MsPeriod)
        {
          Result = false;
        }
        else
        {
          // With a period of 500, checks at 0, 300 and 600 ms return true, false and true.
          LastTime = DateTime.Now;
          Result = true;
        }
        return Result;
      }
    } 
  }
}
