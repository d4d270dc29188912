/*
 * Renders a file's thumbnail through IShellItemImageFactory on a background STA thread. It posts
 * the frozen result to the dispatcher of the thread that created the generator. Construction
 * starts the work at once. Cancel only stops the callback; the thread still runs to its end.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ObleTor.Clients.Windows.Ui.Services
{
	/// <summary>
	/// Asks the Windows shell for a thumbnail of a document's local file on a background thread,
	/// and hands it to onImage on the UI thread unless cancelled first.
	/// </summary>
	public class ThumbnailGenerator
	{
		/// <summary>
		/// Captured on the constructor's thread, so the generator must be constructed on the UI
		/// thread for onImage to run there.
		/// </summary>
		private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
		private volatile bool cancelled;

		public ThumbnailGenerator(NodeDataFile nodeDataFile, System.Drawing.Size size, Action<ImageSource> onImage)
		{
			var path = nodeDataFile.Path;
			var thread = new Thread(() =>
			{
				var image = Generate(path, size);
				if (image != null && !cancelled)
					dispatcher.BeginInvoke(new Action(() =>
					{
						// Checked again here because Cancel may come after the post but before the
						// post runs.
						if (!cancelled)
							onImage(image);
					}));
			}) { IsBackground = true };
			// Shell COM objects expect a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public void Cancel()
		{
			cancelled = true;
		}

		private static ImageSource Generate(string path, System.Drawing.Size size)
		{
			var iid = typeof(IShellItemImageFactory).GUID;
			IShellItemImageFactory factory;
			if (SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out factory) != 0)
				return null;
			IntPtr bitmap;
			// A failing HRESULT from either call yields no image and no callback.
			if (factory.GetImage(new NativeSize { Width = size.Width, Height = size.Height }, 0, out bitmap) != 0)
				return null;
			try
			{
				var source = Imaging.CreateBitmapSourceFromHBitmap(bitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				// Freezing lets a bitmap made on this thread be used on the UI thread. The HBITMAP
				// is deleted whether or not the conversion succeeds.
				source.Freeze();
				return source;
			}
			finally
			{
				DeleteObject(bitmap);
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct NativeSize
		{
			public int Width;
			public int Height;
		}

		[ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IShellItemImageFactory
		{
			[PreserveSig]
			int GetImage(NativeSize size, int flags, out IntPtr bitmap);
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern int SHCreateItemFromParsingName(string path, IntPtr bindContext, ref Guid riid, out IShellItemImageFactory item);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr handle);
	}
}
