/*
 * Formats a sequence as "[ a, b ]" only when ToString is called, and enumerates it again on each
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using ObleTor.Clients.Windows.Util.Collections.Generic;
using NLog;

namespace ObleTor.Clients.Windows.Util.Nlog
{
	class LazyEnumerableToString<T> : LazyToString<IEnumerable<T>>
	{
		public LazyEnumerableToString(IEnumerable<T> value)
			: base(value, c => c.Join())
		{ }
	}
}
