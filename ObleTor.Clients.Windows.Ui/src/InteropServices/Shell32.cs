/*
 * Declares the native entry points, the SHFILEINFO layout and the IImageList COM interface used to
 * fetch system icons. SHGetFileInfo finds an icon index, SHGetImageList gives the image list for a
 * size, GetIcon pulls an icon handle from that list, and DestroyIcon frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ObleTor.Clients.Windows.Ui.InteropServices.Shell32
{
	/// <summary>
	/// The shell's system image lists, by icon size.
	/// </summary>
	public enum SHIL
	{
		/// <summary>
		/// Each value is passed as the list index to SHGetImageList.
		/// </summary>
		SHIL_LARGE = 0,
		SHIL_SMALL = 1,
		SHIL_EXTRALARGE = 2,
		SHIL_SYSSMALL = 3,
		SHIL_JUMBO = 4
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct SHFILEINFO
	{
		public IntPtr hIcon;
		public int iIcon;
		public uint dwAttributes;
		/// <summary>
		/// Fixed-length character buffers, sized to match the native structure's inline arrays.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string szDisplayName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
		public string szTypeName;
	}

	[ComImport, Guid("46EB5926-582E-4017-9FDF-E8998DAA0950"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IImageList
	{
		/// <summary>
		/// The methods follow the interface's vtable order. GetIcon is reached only through its
		/// slot, so no method above it can be removed or reordered.
		/// </summary>
		[PreserveSig] int Add(IntPtr image, IntPtr mask, ref int index);
		[PreserveSig] int ReplaceIcon(int i, IntPtr icon, ref int index);
		[PreserveSig] int SetOverlayImage(int image, int overlay);
		[PreserveSig] int Replace(int i, IntPtr image, IntPtr mask);
		[PreserveSig] int AddMasked(IntPtr image, int mask, ref int index);
		[PreserveSig] int Draw(IntPtr parameters);
		[PreserveSig] int Remove(int i);
		[PreserveSig] int GetIcon(int i, int flags, ref IntPtr icon);
	}

	internal static class NativeMethods
	{
		public const uint SHGFI_SYSICONINDEX = 0x4000;
		public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
		public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
		public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		public const int ILD_TRANSPARENT = 0x1;

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SHGetFileInfo(string path, uint attributes, ref SHFILEINFO info, uint size, uint flags);

		/// <summary>
		/// Imported by ordinal rather than by name.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "#727")]
		public static extern int SHGetImageList(int list, ref Guid riid, out IImageList imageList);

		[DllImport("user32.dll")]
		public static extern bool DestroyIcon(IntPtr icon);
	}
}
