/*
 * Converts between DateTime and millisecond counts measured from 1970-01-01 as returned by the
 * current time zone's ToLocalTime, and formats times to ten-thousandths of a second.
 */
using System;

namespace TempManage.Utils
{
    /// <summary>
    /// DateTime Utilities
    /// </summary>
    public class DateTimeUtil
    {
        public static string ToString(DateTime dt)
        {
            return dt.ToString("yyyy/MM/dd HH:mm:ss:ffff");
        }

        public static long GetTimestamp(DateTime dt)
        {
            return (long)(dt - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))).TotalMilliseconds;
        }

        public static long GetUTCTimestamp(DateTime utc)
        {
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(utc);
            return GetTimestamp(dt);
        }

        public static DateTime GetDateTime(long timestamp)
        {

            // Inverse of GetTimestamp, so 0 returns that converted epoch itself.
            return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(timestamp);
        }

    }
}
