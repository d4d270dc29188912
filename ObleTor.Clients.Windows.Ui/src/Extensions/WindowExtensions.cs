/*
 * Edits a window's Win32 style bits to strip parts of its title bar, working on the handle that
 * WindowInteropHelper gives.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObleTor.Clients.Windows.Ui.Extensions
{
	/// <summary>
	/// Changes the title bar of a window through its Win32 styles; call once the window has a
	/// handle (OnSourceInitialized).
	/// </summary>
	public static class WindowExtensions
	{
		private const int GWL_STYLE = -16;
		private const int GWL_EXSTYLE = -20;
		private const int WS_SYSMENU = 0x80000;
		private const int WS_MAXIMIZEBOX = 0x10000;
		private const int WS_MINIMIZEBOX = 0x20000;
		private const int WS_EX_DLGMODALFRAME = 0x0001;
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOZORDER = 0x0004;
		private const int SWP_FRAMECHANGED = 0x0020;
		private const int WM_SETICON = 0x0080;

		public static void HideMinimizeAndMaximizeButtons(this Window window)
		{
			ChangeStyle(window, GWL_STYLE, style => style & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
		}

		public static void HideClose(this Window window)
		{
			// Without the system menu style, Windows shows no caption buttons and no system menu.
			ChangeStyle(window, GWL_STYLE, style => style & ~WS_SYSMENU);
		}

		public static void RemoveIcon(this Window window)
		{
			// The dialog frame style drops the icon area and the two WM_SETICON messages clear the
			// large and small icons. SetWindowPos with SWP_FRAMECHANGED then makes Windows redraw
			// the frame so the change shows, without moving, sizing or reordering the window.
			var handle = new WindowInteropHelper(window).Handle;
			ChangeStyle(window, GWL_EXSTYLE, style => style | WS_EX_DLGMODALFRAME);
			SendMessage(handle, WM_SETICON, new IntPtr(1), IntPtr.Zero);
			SendMessage(handle, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
			SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
		}

		/// <summary>
		/// Reads the current style at the index and writes back the changed value, so any bits the
		/// callback leaves alone are kept. Before the window has a handle, the handle is zero and
		/// the calls reach no window.
		/// </summary>
		private static void ChangeStyle(Window window, int index, Func<int, int> change)
		{
			var handle = new WindowInteropHelper(window).Handle;
			SetWindowLong(handle, index, change(GetWindowLong(handle, index)));
		}

		[DllImport("user32.dll")]
		private static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll")]
		private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(IntPtr hWnd, IntPtr insertAfter, int x, int y, int width, int height, int flags);
	}
}
