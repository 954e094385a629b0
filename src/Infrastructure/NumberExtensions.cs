/*
 * Small int helpers: Times runs an action for each value from 0 to maxCount - 1 and returns the
 * count, running nothing when the count is zero or less, and Bool maps 1 to true and every other
 * value to false.
 */
using System;
using System.Diagnostics;

namespace brataVia.Infrastructure
{
    public static class NumberExtensions
    {
        [DebuggerStepThrough]
        public static int Times(this int maxCount, Action<int> eachAction)
        {
            for (int i = 0; i < maxCount; i++)
            {
                eachAction(i);
            }
            return maxCount;
        }

        public static bool Bool(this int value)
        {
            return value == 1 ? true : false;
        }
    }
}
