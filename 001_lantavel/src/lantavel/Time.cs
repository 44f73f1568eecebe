/*
 * Steps through a fixed ladder of chart timeframes, tick, 1min, 5min, 15min, 30min, 1hour, 4hour,
 * 1day, 1week, and gives each one's length as a TimeSpan. GetNextTimeFrame and GePreviousTimeFrame
 * are mirror images of the same ladder, so a step up followed by a step down returns the starting
 * value for every rung except the two ends.
 */
using System;
using System.Runtime.CompilerServices;

namespace lantavel
{
	public class Time
	{
		/// <summary>
		/// Moves one rung up, for example 30min to 1hour. Returns null for 1week, the top rung, and
		/// for any value without a case, so callers must check HasValue before stepping again.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TimeFrameEx? GetNextTimeFrame(TimeFrameEx tf)
		{
			switch (tf)
			{
				case TimeFrameEx.tfi_TICK:
					{
						return TimeFrameEx.tfi_1min;
					}
				case TimeFrameEx.tfi_1min:
					{
						return TimeFrameEx.tfi_5min;
					}
				case TimeFrameEx.tfi_5min:
					{
						return TimeFrameEx.tfi_15min;
					}
				case TimeFrameEx.tfi_15min:
					{
						return TimeFrameEx.tfi_30min;
					}
				case TimeFrameEx.tfi_30min:
					{
						return TimeFrameEx.tfi_1hour;
					}
				case TimeFrameEx.tfi_1hour:
					{
						return TimeFrameEx.tfi_4hour;
					}
				case TimeFrameEx.tfi_4hour:
					{
						return TimeFrameEx.tfi_1day;
					}
				case TimeFrameEx.tfi_1day:
					{
						return TimeFrameEx.tfi_1week;
					}
			}

			return null;
		}
		/// <summary>
		/// Moves one rung down, for example 4hour to 1hour. Returns null for tick, the bottom rung,
		/// and for any unlisted value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TimeFrameEx? GePreviousTimeFrame(TimeFrameEx tf)
		{
			switch (tf)
			{
				case TimeFrameEx.tfi_1min:
					{
						return TimeFrameEx.tfi_TICK;
					}
				case TimeFrameEx.tfi_5min:
					{
						return TimeFrameEx.tfi_1min;
					}
				case TimeFrameEx.tfi_15min:
					{
						return TimeFrameEx.tfi_5min;
					}
				case TimeFrameEx.tfi_30min:
					{
						return TimeFrameEx.tfi_15min;
					}
				case TimeFrameEx.tfi_1hour:
					{
						return TimeFrameEx.tfi_30min;
					}
				case TimeFrameEx.tfi_4hour:
					{
						return TimeFrameEx.tfi_1hour;
					}
				case TimeFrameEx.tfi_1day:
					{
						return TimeFrameEx.tfi_4hour;
					}
				case TimeFrameEx.tfi_1week:
					{
						return TimeFrameEx.tfi_1day;
					}
			}

			return null;
		}

		/// <summary>
		/// Tick has no fixed length and maps to TimeSpan.MaxValue. Any value without its own case,
		/// 1week included, falls to the default and also gets MaxValue, so callers should read
		/// MaxValue as "no fixed duration" rather than compare or add it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TimeSpan ConvertTimeFrameToTimeSpan(TimeFrameEx tf)
		{
			switch (tf)
			{
				case TimeFrameEx.tfi_TICK:
					{
						return TimeSpan.MaxValue;
					}
				case TimeFrameEx.tfi_1min:
					{
						return new TimeSpan(0, 1, 0);
					}
				case TimeFrameEx.tfi_5min:
					{
						return new TimeSpan(0, 5, 0);
					}
				case TimeFrameEx.tfi_15min:
					{
						return new TimeSpan(0, 15, 0);
					}
				case TimeFrameEx.tfi_30min:
					{
						return new TimeSpan(0, 30, 0);
					}
				case TimeFrameEx.tfi_1hour:
					{
						return new TimeSpan(1, 0, 0);
					}
				case TimeFrameEx.tfi_4hour:
					{
						return new TimeSpan(4, 0, 0);
					}
				case TimeFrameEx.tfi_1day:
					{
						// One day is written as 24 hours, that is 86,400 seconds.
						return new TimeSpan(24, 0, 0);
					}
				case TimeFrameEx.tfi_1week:
					{
						return new TimeSpan(7, 0, 0, 0);
					}
				default: return TimeSpan.MaxValue;
			}

		}



	}
}
