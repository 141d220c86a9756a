using System;

namespace MITEVEX.Helpers
{
    public static class DateHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, with fractions; a local date is converted to UTC first.
        /// </summary>
        public static double ConvertToUnixTimestamp(DateTime date)
        {
            return (date.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }
    }
}
