extern alias lv;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using lantavel;
using Xunit;
using ZLib;
using Logger = lv::lantavel.Logger;
using LogLevel = lv::lantavel.LogLevel;

namespace Tests
{
    public class LoggerAndTimerTests : IDisposable, ILog_M
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "lantavel-tests-" + Guid.NewGuid().ToString("N"));
        readonly ConcurrentQueue<string> posted = new ConcurrentQueue<string>();

        public void PostStaticMessage(MessageLevel mc, string mes)
        {
            posted.Enqueue(mc + " " + mes);
        }

        public void Dispose()
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        [Fact]
        public void LoggerWritesAllowedLevelsWithTimestamps()
        {
            string file = Path.Combine(dir, "logs", "app.log");
            var log = new Logger(file);
            Assert.True(Directory.Exists(Path.Combine(dir, "logs")));
            log.Log(LogLevel.all, "dropped at none");
            log.Log(LogLevel.none, "kept");
            log.LogLevel = LogLevel.all;
            log.Log(LogLevel.all, "kept at all");
            log.LogPure("pure");
            try { throw new InvalidOperationException("boom"); }
            catch (Exception e) { log.Log(e); }
            log.Close();
            log.Log("after close");

            var lines = File.ReadAllLines(file);
            Assert.Matches(new Regex(@"^\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d kept$"), lines[0]);
            Assert.EndsWith(" kept at all", lines[1]);
            Assert.Equal("pure", lines[2]);
            Assert.Equal("System.InvalidOperationException: boom", lines[3]);
            Assert.Contains("LoggerWritesAllowedLevelsWithTimestamps", lines[4]);
            Assert.Equal(5, lines.Length);
        }

        [Fact]
        public void LogStatWritesStatLogAndAFailedOpenIsQuiet()
        {
            Directory.CreateDirectory(dir);
            string cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir;
                Logger.LogStat(LogLevel.all, "statistics");
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            Assert.EndsWith(" statistics", File.ReadAllLines(Path.Combine(dir, "stat.log")).Last());

            var onDirectory = new Logger(dir);
            onDirectory.Log("nowhere");
            onDirectory.LogPure("nowhere");
            Assert.True(Directory.Exists(dir));
        }

        [Fact]
        public void TimerTicksAtItsPeriodStopsAndReportsHandlerErrors()
        {
            var timer = new TimerWithTry("clock", this) { Period = 50 };
            int ticks = 0;
            timer._Tick += () => Interlocked.Increment(ref ticks);
            timer.Start();
            Assert.True(timer.Running);
            Assert.True(Net.WaitFor(() => ticks >= 3));
            timer.Stop();
            Assert.False(timer.Running);
            Thread.Sleep(100);
            int stopped = ticks;
            Thread.Sleep(200);
            Assert.Equal(stopped, ticks);

            // a restart right after Stop leaves one thread ticking, not two
            timer.Start();
            timer.Stop();
            timer.Start();
            Thread.Sleep(100);
            int restarted = ticks;
            Thread.Sleep(1000);
            timer.Stop();
            Assert.InRange(ticks - restarted, 10, 28);

            var failing = new TimerWithTry("pump", this) { Period = 50 };
            failing._Tick += () => { throw new Exception("broken"); };
            failing.Start();
            Assert.True(Net.WaitFor(() => posted.Count >= 2));
            failing.Dispose();
            Assert.Equal("Error TimerWithTry for entity [pump] error: broken", posted.First());
        }

        [Fact]
        public void PeriodTimerIsTrueOncePerPeriod()
        {
            var p = new PeriodTimer(200);
            Assert.True(p.Now);
            Assert.False(p.Now);
            Thread.Sleep(250);
            Assert.True(p.Now);
            Assert.False(p.Now);
        }
    }
}
