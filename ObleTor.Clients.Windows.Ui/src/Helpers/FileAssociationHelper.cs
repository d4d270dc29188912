using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObleTor.Clients.Windows.Ui.Helpers
{
	public static class FileAssociationHelper
	{
		private const int ASSOCSTR_FRIENDLYAPPNAME = 4;
		private const int ASSOCF_NONE = 0;

		/// <summary>
		/// The name of the application Windows opens files of the extension with (without the
		/// dot), or null when there is none.
		/// </summary>
		public static string GetDefaultApplicationName(string extension)
		{
			if (string.IsNullOrEmpty(extension))
				return null;
			uint length = 0;
			var dotted = "." + extension.TrimStart('.');
			AssocQueryString(ASSOCF_NONE, ASSOCSTR_FRIENDLYAPPNAME, dotted, null, null, ref length);
			if (length == 0)
				return null;
			var name = new StringBuilder((int)length);
			return AssocQueryString(ASSOCF_NONE, ASSOCSTR_FRIENDLYAPPNAME, dotted, null, name, ref length) == 0 ? name.ToString() : null;
		}

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		private static extern uint AssocQueryString(int flags, int str, string assoc, string extra, StringBuilder output, ref uint length);
	}
}
