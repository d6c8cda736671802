using System;

namespace Rebar.Util
{
    /// <summary>
    /// Dates as a property list stores them: whole seconds.
    /// </summary>
    public static class PropertyList
    {
        /// <summary>
        /// The date rounded to the nearest whole second, keeping its Kind, as it reads back after a
        /// save.
        /// </summary>
        public static DateTime NearestPListDateTime(this DateTime date)
        {
            long ticks = (date.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond;
            return new DateTime(Math.Min(ticks, DateTime.MaxValue.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond), date.Kind);
        }

        /// <summary>
        /// The date cut down to a multiple of span (e.g. whole seconds), keeping its Kind.
        /// </summary>
        public static DateTime Truncate(this DateTime date, TimeSpan span)
        {
            return span <= TimeSpan.Zero ? date : date.AddTicks(-(date.Ticks % span.Ticks));
        }
    }
}
