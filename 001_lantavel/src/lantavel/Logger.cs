/*
 * Appends lines to a text file that is opened lazily on the first Log or LogPure call. The file is
 * opened for append with read/write sharing and wrapped in a synchronized writer, and every line
 * is flushed at once. Log with a level drops messages whose numeric level is above the logger's
 * own. All I/O errors are swallowed, so logging never throws to the caller. LogStat routes
 * messages through one shared instance writing stat.log, which resolves against the current
 * directory.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace lantavel
{
	public class Logger
	{
		/// <summary>
		/// Stays null until the first write opens the file, and stays null for good if that open
		/// fails.
		/// </summary>
		private TextWriter outFile = null;
        /// <summary>
        /// Set before the open is attempted, so a failed open is never retried and later writes
        /// return early.
        /// </summary>
        private bool m_sinit = false;
        private String m_fileName = null;
        /// <summary>
        /// Starts at none, so until LogLevel is set, Log with a level writes only levels whose
        /// numeric value is not above none's.
        /// </summary>
        private LogLevel m_level = LogLevel.none;


		public LogLevel LogLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
			get { return m_level; }
            [MethodImpl(MethodImplOptions.NoInlining)]
			set { m_level = value; }
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Logger(String fileName)
		{
            this.m_sinit = false;
            this.m_level = LogLevel.none;

			// A bare name such as stat.log yields an empty directory, so nothing is created and
			// the file lands in the current directory.
			string dir = Path.GetDirectoryName(fileName);

            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

			this.m_fileName = fileName;
		}

        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.m_fileName; }
        }

        /// <summary>
        /// Created on the first LogStat call and reused for the life of the process.
        /// </summary>
        static Logger _sLogger = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogStat(LogLevel level, string msg)
        {
            if (_sLogger == null)
            {
                _sLogger = new Logger("stat.log");
                _sLogger.LogLevel = LogLevel.all;
            }
            _sLogger.Log(level, msg);
            _sLogger.LogLevel = LogLevel.all;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Log(LogLevel level, string msg)
        {
            try
            {
                // Lower numbers pass. With a hypothetical m_level of 2, level 3 is dropped while
                // levels 1 and 2 are written.
                if ((int)level > (int)m_level)
                    return;

                this.Log(msg);
            }
            catch { }
        }

        // Synchronized, so two first calls cannot both open the file or drop a line.
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public virtual void Log(String msg)
        {
            try
            {
                // An opened flag with no writer means the earlier open failed, so the message is
                // dropped quietly.
                if (m_sinit)
                {
                    if (outFile == null)
                    {
                        return;
                    }
                }
                else
                {
                    m_sinit = true;

                    // initialize log file
                    try
                    {
                        FileStream fs = new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        // Synchronized serializes WriteLine and Flush calls from several threads
                        // on this writer.
                        outFile = TextWriter.Synchronized(new StreamWriter(fs));
                    }
                    catch { }
                }

                // write data
                DateTime t = DateTime.Now;
                // Each line starts with the local date as year.month.day, a space, the 24-hour
                // time, and another space.
                string s = t.ToString("yyyy.MM.dd") + " " + t.ToString("HH:mm:ss") + " ";
                // If the first open failed, outFile is null here, and the exception is swallowed
                // by the outer catch.
                outFile.WriteLine(s + msg);

                // flush data
                outFile.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Uses the same lazy open as Log but writes the message without a timestamp and with no
        /// level check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void LogPure(String msg)
        {
            try
            {
                if (m_sinit)
                {
                    if (outFile == null)
                    {
                        return;
                    }
                }
                else
                {
                    m_sinit = true;

                    // initialize log file
                    try
                    {
                        FileStream fs = new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        outFile = TextWriter.Synchronized(new StreamWriter(fs));
                    }
                    catch { }
                }

                // write data
                outFile.WriteLine(msg);

                // flush data
                outFile.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Does not open the file itself, so nothing is written until Log or LogPure has opened it.
        /// The entry takes two lines: the full type name with the message, then the stack trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Log(Exception t)
        {
            try
            {
                outFile.WriteLine(t.GetType().FullName + ": " + t.Message);
                outFile.WriteLine(t.StackTrace.ToString());

                // flush data
                outFile.Flush();
            }
            catch { }
        }

        /// <summary>
        /// The opened flag stays true and outFile keeps the closed writer, so writes after Close
        /// fail inside their catch blocks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Close()
        {
            try
            {
                outFile.Flush();
                outFile.Close();
            }
            catch { }
        }
    }
}
