using System;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Local times to and from Unix time in milliseconds.
    /// </summary>
    public static class TimeConversion
    {
        public static DateTime ToDateTime(double milliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds((long)milliseconds).LocalDateTime;
        }

        public static long ToUnixDateTime(this DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }
    }
}
