/*
 * Supplies a fixed list of 25 whole-hour offsets from +12 down to -12, with "UTC" for zero. It
 * also maps a display name or a numeric offset to its position in that list. Both lookups rebuild
 * the list on each call and scan it in order, so the index they return matches the position in the
 * list from GetTimeZoneList, and -1 means no match.
 */
using System;
using System.Collections.Generic;

namespace TempManage.Model
{
    /// <summary>
    /// 时区
    /// </summary>
    public class TimeZone
    {
        public double TimeZoneID { get; set; }

        public String TimeZoneName { get; set; }


        /// <summary>
        /// A new list is built on every call, so a caller can change it without affecting later
        /// calls. Index 0 is +12 and index 12 is UTC.
        /// </summary>
        public static List<TimeZone> GetTimeZoneList()
        {
            var list = new List<TimeZone>();
            list.Add(new TimeZone() { TimeZoneID = 12, TimeZoneName = "+12" });
            list.Add(new TimeZone() { TimeZoneID = 11, TimeZoneName = "+11" });
            list.Add(new TimeZone() { TimeZoneID = 10, TimeZoneName = "+10" });
            list.Add(new TimeZone() { TimeZoneID = 9, TimeZoneName = "+9" });            
            list.Add(new TimeZone() { TimeZoneID = 8, TimeZoneName = "+8" });
            list.Add(new TimeZone() { TimeZoneID = 7, TimeZoneName = "+7" });
            list.Add(new TimeZone() { TimeZoneID = 6, TimeZoneName = "+6" });
            list.Add(new TimeZone() { TimeZoneID = 5, TimeZoneName = "+5" });
            list.Add(new TimeZone() { TimeZoneID = 4, TimeZoneName = "+4" });
            list.Add(new TimeZone() { TimeZoneID = 3, TimeZoneName = "+3" });
            list.Add(new TimeZone() { TimeZoneID = 2, TimeZoneName = "+2" });
            list.Add(new TimeZone() { TimeZoneID = 1, TimeZoneName = "+1" });
            list.Add(new TimeZone() { TimeZoneID = 0, TimeZoneName = "UTC" });
            list.Add(new TimeZone() { TimeZoneID = -1, TimeZoneName = "-1" });
            list.Add(new TimeZone() { TimeZoneID = -2, TimeZoneName = "-2" });
            list.Add(new TimeZone() { TimeZoneID = -3, TimeZoneName = "-3" });
            list.Add(new TimeZone() { TimeZoneID = -4, TimeZoneName = "-4" });
            list.Add(new TimeZone() { TimeZoneID = -5, TimeZoneName = "-5" });
            list.Add(new TimeZone() { TimeZoneID = -6, TimeZoneName = "-6" });
            list.Add(new TimeZone() { TimeZoneID = -7, TimeZoneName = "-7" });
            list.Add(new TimeZone() { TimeZoneID = -8, TimeZoneName = "-8" });
            list.Add(new TimeZone() { TimeZoneID = -9, TimeZoneName = "-9" });
            list.Add(new TimeZone() { TimeZoneID = -10, TimeZoneName = "-10" });
            list.Add(new TimeZone() { TimeZoneID = -11, TimeZoneName = "-11" });
            list.Add(new TimeZone() { TimeZoneID = -12, TimeZoneName = "-12" });
            return list;
        }

  
        /// <summary>
        /// Matching uses exact string equality. "+8" gives 4, but "8" or "UTC+8" gives -1, and zero
        /// is found only as "UTC", not "0" or "+0".
        /// </summary>
        public static int GetIndex(string val)
        {
            var list = GetTimeZoneList();
            for (int i = 0; i < list.Count; i++)
            {
                var timezone = list[i];
                if (timezone.TimeZoneName == val)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Matching uses exact double equality. 8 gives 4, -12 gives 24, and 5.5 gives -1 because
        /// only whole hours are listed.
        /// </summary>
        public static int GetIndex(double val)
        {
            var list = GetTimeZoneList();
            for (int i = 0; i < list.Count; i++)
            {
                var timezone = list[i];
                if (timezone.TimeZoneID == val)
                    return i;
            }
            return -1;
        }
    }


}
