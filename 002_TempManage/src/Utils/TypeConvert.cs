/*
 * Turns values read from query results, such as ExecuteScalar results or DataSet cells, into typed
 * values, mapping DBNull to a default of 0, false or DateTime.MinValue. Only GetDateTime catches
 * conversion errors; the others throw on input that cannot be converted.
 */
using System;

namespace TempManage.Utils
{
    public class TypeConvert
    {
        public static int GetInt(object obj)
        {
            // A null obj is not DBNull, but Convert.ToInt32(null) also returns 0.
            if (obj != DBNull.Value)
                return Convert.ToInt32(obj);
            else
                return 0;
        }

        public static double GetDouble(object obj)
        {
            if (obj != DBNull.Value)
                return Convert.ToDouble(obj);
            else
                return 0d;
        }

        public static DateTime GetDateTime(object obj)
        {
            if (obj != DBNull.Value)
            {
                try
                {
                    return Convert.ToDateTime(obj);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// Use this for values beyond the int range, since SQLite integers can be 64-bit.
        /// </summary>
        public static long GetInteger(object obj)
        {
            if (obj != DBNull.Value)
                return Convert.ToInt64(obj);
            else
                return 0L;
        }

        public static bool GetBool(object obj)
        {
            if (obj != DBNull.Value)
                return Convert.ToBoolean(obj);
            else
                return false;
        }

        public static string GetString(object obj)
        {
            // There is no DBNull check here: DBNull gives an empty string, and a null obj throws.
            return obj.ToString();
        }
    }
}
