/*
 * Keeps a value and a formatter so that the string is built only inside ToString.
 */
using System;
using NLog;

namespace ObleTor.Clients.Windows.Util.Nlog
{
	class LazyToString<T>
	{
		private readonly T value;
		private readonly Func<T,string> formatter;

		public LazyToString(T value, Func<T,string> formatter)
		{
			this.value = value;
			this.formatter = formatter;
		}

		public override string ToString()
		{
			// The formatter runs on every call, and its result is not cached.
			return formatter(value);
		}
	}
}
