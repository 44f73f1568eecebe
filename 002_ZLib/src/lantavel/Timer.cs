/*
 * A background thread calls Tick every Period milliseconds until it is stopped. TimerWithTry turns
 * Tick into an event and logs handler exceptions, so they do not end the thread. Stop sets
 * StopEvent, which wakes the waiting thread so it can exit without waiting out the period.
 */
using System;
using System.Threading;
using ZLib;

namespace lantavel
{
  public class BaseWinTimer
  {
    private Thread TimerThread;
    protected int _Period;
    private AutoResetEvent StopEvent;
    private bool ServiceStopped;
    private bool isRunning;

    public BaseWinTimer()
    {
      _Period = 10000;
      StopEvent = new AutoResetEvent(false);
      ServiceStopped = false;
      isRunning = false;
    }

    public int Period
    {
      get { return _Period; }
      set { _Period = value; }
    }

    public bool Running
    {
      get { return isRunning; }
    }

    public void Start()
    {
      if (isRunning)
      {
        return;
      }

      // Clears any signal left over from an earlier Stop, so the new thread does not wake at once.
      StopEvent.Reset();
      ServiceStopped = false;
      TimerThread = new Thread(TimerProc);
      TimerThread.IsBackground = true;
      TimerThread.Start();
      isRunning = true;
    }

    public void Stop()
    {
      ServiceStopped = true;
      StopEvent.Set();
      // Does not wait for the thread to finish, so a Tick already running completes after Stop
      // returns.
      isRunning = false;
    }

    public void Dispose()
    {
      Stop();
    }

    private void TimerProc()
    {
      // A thread that a later Start has replaced ends too, even though that Start cleared the
      // stop flag.
      while (!ServiceStopped && TimerThread == Thread.CurrentThread)
      {
        // _Period is read on every pass, so a change to Period takes effect at the next wait. A
        // false result means the time ran out and a tick is due; true means Stop signalled.
        bool stopSignalled = StopEvent.WaitOne(_Period, false);

        if (!stopSignalled)
        {
          Tick();
        }
      }
    }

    public virtual void Tick()
    {
      // do nothing
    }
  }

  public class TimerWithTry : BaseWinTimer
  {
    public event Action _Tick;
    private object ParentObj;
    private ILog_M lm;

    public TimerWithTry(object ParentObj) : this(ParentObj, null)
    {
    }

    // logmessage can be null
    public TimerWithTry(object ParentObj, ILog_M lm)
    {
      this.lm = lm;
      this.ParentObj = ParentObj;
    }

    public override void Tick()
    {
      if (_Tick == null)
      {
        return;
      }
      try
      {
        _Tick();
      }
      catch (Exception ex)
      {
        // If ParentObj is null, the message shows empty brackets, because concatenating null gives
        // an empty string.
        string entityName = null;
        if (ParentObj != null)
        {
          entityName = ParentObj.ToString();
        }
        if (lm != null)
        {
          lm.PostStaticMessage(MessageLevel.Error, "TimerWithTry for entity [" + entityName + "] error: " + ex.Message);
        }
      }
    }
  }
}
