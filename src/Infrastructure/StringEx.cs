/*
 * String helpers: Check throws ArgumentNullException for null or empty input and otherwise returns
 * the input unchanged, while ToInt and ToULong parse text and fall back to a fixed value instead
 * of throwing.
 */
using System;

namespace brataVia.Infrastructure
{
    public static class StringEx
    {
        public static string Check(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }
            return value;
        }

        public static string Log(this string value) 
        {
            if (string.IsNullOrEmpty(value))
            {
                return "Nothing passed";
            }
            
            var message = string.Format("{0} : {1}", DateTime.Now, value);

            return value;
        }

        /// <summary>
        /// Returns -1 for null, empty, non-numeric or out-of-range text, so a parsed "-1" looks the
        /// same as a failure to callers.
        /// </summary>
        public static int ToInt(this string s)
        {
            int i;

            if (Int32.TryParse(s, out i))
                return i;

            return -1;
        }

        /// <summary>
        /// Returns 0 on any failure, including negative numbers and values above UInt64.MaxValue.
        /// </summary>
        public static ulong ToULong(this string s)
        {
            ulong l;

            if (UInt64.TryParse(s, out l))
                return l;

            return 0;
        }
    }
}
