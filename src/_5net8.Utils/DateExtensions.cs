namespace _5net8.Utils.Extensions
{
    public static class DateExtensions
    {
        /// <summary>Unix time in milliseconds to a local DateTime.</summary>
        public static DateTime ToDateTimeFromMillisec(this long millisec)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(millisec).LocalDateTime;
        }
    }
}
