/*
 * Formats a byte count, taken from an INode or a boxed long, as text through the Windows Shlwapi
 * StrFormatByteSize function.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Data;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Converters
{
	/// <summary>
	/// Converts a size into a human readable file size.
	/// </summary>
	internal class HumanReadableSizeConverter : IValueConverter
	{
        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern long StrFormatByteSize(long fileSize, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buffer, int bufferSize);
        
        /// <summary>
        /// Converts the first parameter into a human readable file size.
        /// </summary>
        /// <param name="filesize"></param>
        /// <returns></returns>
        public static string StrFormatByteSize(long filesize)
        {
            // Zero is answered directly as "0 KB" without calling the native function.
            if (filesize == 0)
            {
                return "0 KB";
            }
            // The buffer holds 11 characters, and its capacity is passed as the buffer size so the
            // native call writes no more than that.
            var sb = new StringBuilder(11);
            StrFormatByteSize(filesize, sb, sb.Capacity);
            return sb.ToString();
        }

		public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
            try
            {
                long result = -1;
                if (value is INode)
                {
                    // Folders and other non-file nodes get -1, which renders as an empty string,
                    // as do null and negative values.
                    result = ((INode)value).IsFile ? ((INode)value).Size : -1;
                }
                else if (value != null)
                    result = (long) value;

                return result >= 0 ? StrFormatByteSize(result) : "";
            }
            catch (InvalidCastException)
            {
                // Reached when value is boxed as any type other than long, such as an int, so the
                // target keeps its current value.
                return Binding.DoNothing;
            }
		}

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
