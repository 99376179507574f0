/*
 * Extension methods that turn an object into a string or null.
 */
using System;

namespace Infrastructure.Shared.Helpers
{
    public static class SessionNullChecker
    {
        /// <summary>
        /// Null, or anything whose string form is empty, gives null.
        /// </summary>
        public static string? ObjectToString(this object value)
        {
            if (string.IsNullOrEmpty(Convert.ToString(value)))
                return null;

            return Convert.ToString(value);
        }
    }

    public static class SessionNullCheckers
    {
        /// <summary>
        /// Only null gives null; an empty string stays empty.
        /// </summary>
        public static string? ObjectToStrings(this object value)
        {
            if (value == null)
                return null;

            return Convert.ToString(value);
        }
    }
}
