namespace ObleTor.Clients.Windows.Util.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class ArrayExtensions
    {
        /// <summary>
        /// Determines whether two arrays are the same size and their corresponding elements are equal.
        /// </summary>
        /// <typeparam name="T">Type of items stored in arrays</typeparam>
        /// <param name="a">First array for comparison</param>
        /// <param name="b">Second array for comparison</param>
        public static bool Equals<T>(this T[] a, T[] b)
        {
            // Arrays have an instance Equals(object), so a.Equals(b) with one argument binds to
            // that reference comparison. Call ArrayExtensions.Equals(a, b) to reach this method.
            return a.Equals(b, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Determines whether two arrays are the same size and their corresponding elements are equal.
        /// Equal is determined by calling comparer.Equals(T,T) on pairs of corresponding elements.
        /// </summary>
        /// <typeparam name="T">Type of items stored in arrays</typeparam>
        /// <param name="a">First array for comparison</param>
        /// <param name="b">Second array for comparison</param>
        /// <param name="comparer">Comparer to use to determine equality</param>
        public static bool Equals<T>(this T[] a, T[] b, IEqualityComparer<T> comparer)
        {
            // Two null arrays count as equal.
            if (a == null && b == null)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            // Checking the length first keeps the loop from reading past the end of the shorter
            // array.
            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                // The comparer is first used here, so a null comparer only fails when both arrays
                // are non-empty.
                if (!comparer.Equals(a[i], b[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
