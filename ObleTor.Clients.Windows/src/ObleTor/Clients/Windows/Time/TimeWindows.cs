/*
 * Converts millisecond counts since the Unix epoch into DateTime values of a chosen kind, with a
 * nullable form that treats zero as no value.
 */
using System;

namespace ObleTor.Clients.Windows.Time
{
    class TimeWindows
    {
        public static DateTime ToDateTime(long millisecondsSinceJavaEpoch, DateTimeKind kind)
        {
            // Milliseconds become ticks at 10,000 per millisecond, so 1500 gives 15,000,000 ticks,
            // 1.5 seconds past the epoch; negative input lands before the epoch.
            TimeSpan span = new TimeSpan(millisecondsSinceJavaEpoch * TimeSpan.TicksPerMillisecond);
            DateTime result = new DateTime(1970, 1, 1, 0, 0, 0, 0, kind);
            return result + span;
        }

        public static DateTime EpochFor(DateTimeKind kind)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, 0, kind);
        }

        public static DateTime? ToNullableDateTime(long millisecondsSinceJavaEpoch, DateTimeKind kind)
        {
            // Zero means no value here, so a time exactly at the epoch can never be returned by
            // this method.
            if (millisecondsSinceJavaEpoch == 0)
            {
                return null;
            }
            DateTime dt = ToDateTime(millisecondsSinceJavaEpoch, kind);
            return new Nullable<DateTime>(dt);
        }
    }
}
