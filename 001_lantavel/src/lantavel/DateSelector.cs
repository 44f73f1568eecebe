/*
 * Filters a stream of timestamps down to those that open a new period of the chosen time frame,
 * remembering in one field the last minute, hour or week number it accepted. UseThisDate expects
 * timestamps in order; each true answer records the value, and Reset clears it so the next
 * qualifying timestamp passes again. Week numbers come from getWeek, which applies the ru-RU
 * culture's calendar week rule and first day of week.
 */
using System.Globalization;
using System;
namespace lantavel
{
    public class DateSelector
    {
        private TimeFrameEx mTF;
        /// <summary>
        /// Last accepted minute, hour or week number; -1 matches none of these, so a new or reset
        /// selector always accepts the first qualifying timestamp.
        /// </summary>
        private int mLastValue = -1;
        public DateSelector(TimeFrameEx tf)
        {
            mTF = tf;
        }

        public override string ToString()
        {
            return mTF.ToString();
        }

        public void Reset()
        {
            mLastValue = -1;
        }

        /// <summary>
        /// Отдает да или нет в соответствии с разделением интервалов
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public bool UseThisDate(DateTime dt)
        {
            // Only the single field is compared, not the whole date: with Minutes5, the inputs
            // 10:04, 10:05, 10:05:40, 10:07 and 10:10 give false, true, false, false, true. Time
            // frames not listed here fall through and return false.
            switch (mTF)
            {
                // Every tick passes, and mLastValue is left untouched.
                case TimeFrameEx.Ticks:
                    return true;
                case TimeFrameEx.Minutes1:
                    if ((dt.Minute % 1 == 0) && (dt.Minute != mLastValue))
                    {
                        mLastValue = dt.Minute;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Minutes5:
                    if ((dt.Minute % 5 == 0) && (dt.Minute != mLastValue))
                    {
                        mLastValue = dt.Minute;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Minutes15:
                    if ((dt.Minute % 15 == 0) && (dt.Minute != mLastValue))
                    {
                        mLastValue = dt.Minute;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Minutes30:
                    if ((dt.Minute % 30 == 0) && (dt.Minute != mLastValue))
                    {
                        mLastValue = dt.Minute;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Hour:
                    if ((dt.Hour % 1 == 0) && (dt.Hour != mLastValue))
                    {
                        mLastValue = dt.Hour;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Hour4:
                    if ((dt.Hour % 4 == 0) && (dt.Hour != mLastValue))
                    {
                        mLastValue = dt.Hour;
                        return true;
                    }
                    else
                        return false;
                case TimeFrameEx.Weeks:
                    // The first date in each new week number passes, and the starting value of -1
                    // makes the first call always pass.
                    if (mLastValue != getWeek(dt))
                    {
                        mLastValue = getWeek(dt);
                        return true;
                    }
                    else
                        return false;
            }
            return false;
        }

        public int getWeek(DateTime date)
        {
            CultureInfo ci = CultureInfo.CreateSpecificCulture("ru-RU");
            Calendar cal = ci.Calendar;
            return cal.GetWeekOfYear(date, ci.DateTimeFormat.CalendarWeekRule, ci.DateTimeFormat.FirstDayOfWeek); // week might contain 52, 53, or 1
        }
    }
}
