/*
 * Removes or inserts runs of list items in place, one element at a time.
 */
namespace ObleTor.Clients.Windows.Util.Collections.Generic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class ListExtensions
	{
		public static void RemoveAt<T>(this IList<T> source, int index, int count)
		{
			for (int i = 0; i < count; i++)
			{
				// Each removal shifts later items down, so the same index is removed count times.
				source.RemoveAt(index);
			}
		}

		public static void Insert<T>(this IList<T> source, int index, IEnumerable<T> items)
		{
			// Inserting in reverse at a fixed index keeps the original order: [a, b] at 0 becomes
			// [a, b, ...].
			foreach (var item in items.Reverse())
			{
				source.Insert(index, item);
			}
		}
	}
}
