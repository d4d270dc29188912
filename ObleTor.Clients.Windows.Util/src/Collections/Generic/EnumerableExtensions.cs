/*
 * Formats any sequence as one delimited string, wrapped in a prefix and suffix.
 */
namespace ObleTor.Clients.Windows.Util.Collections.Generic
{
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        public static string Join<T>(this IEnumerable<T> source, string prefix = "[ ", string separator = ", ", string suffix = " ]")
        {
            // With defaults, {1, 2} yields "[ 1, 2 ]" and an empty sequence yields "[  ]".
            return prefix + string.Join(separator, source.Select(x => x.ToString())) + suffix;
        }
    }
}
