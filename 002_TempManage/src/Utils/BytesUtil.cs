/*
 * Extension helpers for lists and byte arrays: a bounded linear search, copying a sub-range, and
 * conversion between bytes and hexadecimal or binary text. FromHexString reverses ToHexString when
 * no separator, or only spaces, were used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TempManage.Utils
{
    public static class BytesUtil
    {
        /// <summary>
        /// Checks only indexes pos to pos + length - 1 and returns the first match, or -1; e.g.
        /// target 5 in {1,5,5} with pos 0, length 3 gives 1.
        /// </summary>
        public static int IndexOf<T>(this IList<T> source, T target, int pos, int length) where T : IEquatable<T>
        {
            for (int i = pos; i < pos + length; i++)
            {
                if (source[i].Equals(target)) return i;
            }

            return -1;
        }

        public static T[] CloneRange<T>(this IList<T> source, int offset, int length)
        {
            T[] result;
            // Arrays take the Array.Copy path and other lists are copied element by element; both
            // give the same new array.
            T[] sourceArray = source as T[];
            if (sourceArray != null)
            {

                result = new T[length];
                Array.Copy(sourceArray, offset, result, 0, length);
                return result;
            }

            result = new T[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = source[offset + i];
            }

            return result;
        }

        public static string ToHexString(this byte[] bytes)
        {
            return ToHexString(bytes, "");
        }

        public static string ToHexString(this byte[] bytes, string separator)
        {
            string hexString = string.Empty;

            if (bytes != null)
            {
                StringBuilder output = new StringBuilder();
                // Each byte becomes two uppercase hex digits followed by the separator, the last
                // byte included, so {0x0A,0xFF} with " " gives "0A FF ".
                for (int i = 0; i < bytes.Length; i++)
                    output.Append(bytes[i].ToString("X2") + separator);

                hexString = output.ToString();
            }

            return hexString;
        }

        public static byte[] FromHexString(this string hexString)
        {
            // Spaces are removed and letters uppercased first, so "0a ff" parses to {0x0A,0xFF};
            // an odd digit count or any non-hex pair returns null.
            hexString = hexString.Replace(" ", "");
            hexString = hexString.ToUpper();

            if (hexString.Length % 2 != 0)
                return null;

            byte[] bytes = new byte[hexString.Length / 2];

            for (int i = 0; i < hexString.Length / 2; i++)
            {
                string byteValue = hexString.Substring(i * 2, 2);

                if (Regex.IsMatch(byteValue, "[A-F0-9]{2}"))
                    bytes[i] = Convert.ToByte(byteValue, 16);
                else
                    return null;
            }

            return bytes;

        }

        public static string ToBitString(this byte[] bytes)
        {
            return ToBitString(bytes, "");
        }

        public static string ToBitString(this byte[] bytes, string separator)
        {
            string bitString = string.Empty;

            if (bytes != null)
            {
                StringBuilder output = new StringBuilder();
                // Each byte is padded to eight binary digits, e.g. 5 becomes 00000101, then
                // followed by the separator.
                for (int i = 0; i < bytes.Length; i++)
                    output.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0') + separator);

                bitString = output.ToString();
            }

            return bitString;
        }
    }
}
