/*
 * Turns integers into TimeSpan durations, so 5.Minutes() is a five-minute span.
 */
namespace ObleTor.Clients.Windows.Util.Extensions
{
	using System;

	public static class IntegerExtensions
	{
		public static TimeSpan Hours(this int hours)
		{
			// Values past a unit's range carry over: 90.Minutes() gives 1 hour 30 minutes.
			return new TimeSpan(hours, 0, 0);
		}

		public static TimeSpan Minutes(this int minutes)
		{
			return new TimeSpan(0, minutes, 0);
		}

		public static TimeSpan Seconds(this int seconds)
		{
			return new TimeSpan(0, 0, seconds);
		}

		public static TimeSpan Milliseconds(this int millseconds)
		{
			return new TimeSpan(0, 0, 0, 0, millseconds);
		}
	}
}
