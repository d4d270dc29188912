namespace ObleTor.Clients.Windows.Util.Helpers
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using Microsoft.Win32;

	/// <summary>
	/// Helps with operations performed on file extensions
	/// </summary>
	public static class FileExtensionUtil
	{
		/// <summary>
		/// One entry per distinct MIME type, kept for the process lifetime. Empty results are
		/// cached as well.
		/// </summary>
		private static readonly ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();

		/// <summary>
		/// Gets the default extension associated with a specified mime type.
		/// </summary>
		/// <param name="mimeType"></param>
		/// <returns></returns>
		public static string GetDefaultExtension(string mimeType)
		{
			// Null or empty input returns "" and is never cached.
			if (string.IsNullOrEmpty(mimeType))
			{
				return "";
			}

			string result;
			if (cache.TryGetValue(mimeType, out result))
			{
				return result;
			}

			RegistryKey key;
			// A missing key or Extension value yields "", and that result is cached, so later
			// registry changes are not seen.
			key = Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type\" + mimeType, false);
			object value = key != null ? key.GetValue("Extension", null) : null;
			if (key != null)
				key.Close();
			result = value != null ? value.ToString() : string.Empty;

			// The leading dot is stripped, so ".pdf" becomes "pdf".
			if (result != null && result.Length > 0 && result[0] == '.')
			{
				result = result.Substring(1);
			}

			try
			{
				cache.TryAdd(mimeType, result);
			}
			catch(OverflowException)
			{
				// In theory this might happen from untrusted input - we don't really
				// care - all we care about is not trusting input
			}

			return result;
		}
	}
}
