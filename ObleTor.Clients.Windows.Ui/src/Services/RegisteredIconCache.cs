/*
 * Caches shell icons as frozen ImageSources, keyed by extension and image-list size. On a miss, it
 * asks the shell for the icon index, fetches the icon from the system image list for that size and
 * converts it.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ObleTor.Clients.Windows.Ui.InteropServices.Shell32;

namespace ObleTor.Clients.Windows.Ui.Services
{
	/// <summary>
	/// The shell's icon for files of an extension (or for folders, with no extension), per size,
	/// kept once read.
	/// </summary>
	public class RegisteredIconCache
	{
		private readonly ConcurrentDictionary<string, ImageSource> cache = new ConcurrentDictionary<string, ImageSource>();

		public ImageSource GetImageSource(string extension, SHIL size)
		{
			// The extension "txt" at SHIL_SMALL gets the key "txt|SHIL_SMALL", and a null
			// extension gets "|SHIL_SMALL". ".txt" gets its own key, though Load gives the same
			// icon. A null result is cached too.
			var key = (extension ?? "") + "|" + size;
			return cache.GetOrAdd(key, k => Load(extension, size));
		}

		private static ImageSource Load(string extension, SHIL size)
		{
			var info = new SHFILEINFO();
			var folder = string.IsNullOrWhiteSpace(extension);
			// With SHGFI_USEFILEATTRIBUTES the made-up name need not exist; only its extension and
			// the attribute matter.
			NativeMethods.SHGetFileInfo(folder ? "folder" : "file." + extension.TrimStart('.'),
				folder ? NativeMethods.FILE_ATTRIBUTE_DIRECTORY : NativeMethods.FILE_ATTRIBUTE_NORMAL,
				ref info, (uint)System.Runtime.InteropServices.Marshal.SizeOf(info),
				NativeMethods.SHGFI_SYSICONINDEX | NativeMethods.SHGFI_USEFILEATTRIBUTES);
			var iid = typeof(IImageList).GUID;
			IImageList list;
			if (NativeMethods.SHGetImageList((int)size, ref iid, out list) != 0)
				return null;
			var icon = IntPtr.Zero;
			list.GetIcon(info.iIcon, NativeMethods.ILD_TRANSPARENT, ref icon);
			if (icon == IntPtr.Zero)
				return null;
			try
			{
				var source = Imaging.CreateBitmapSourceFromHIcon(icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				// Frozen so it can be used from any thread.
				source.Freeze();
				return source;
			}
			finally
			{
				NativeMethods.DestroyIcon(icon);
			}
		}
	}
}
