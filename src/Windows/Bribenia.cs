/*
 * Declares Win32 structures and user32 imports, with message, hit-test, class-style and menu
 * constants, for finding, messaging and adjusting windows. The struct fields mirror the native
 * layouts by position.
 */
using System;
using System.Runtime.InteropServices;
namespace Bribenia.Windows
{
	public struct MARGINS
	{
		public int leftWidth;
		public int rightWidth;
		public int topHeight;
		public int bottomHeight;
	}
	/// <summary>
	/// C# structs are laid out sequentially by default, so field order and widths must match the
	/// native structure; the IntPtr fields take 4 bytes in a 32-bit process and 8 in a 64-bit one.
	/// </summary>
	public struct SYSTEM_INFO
	{
		public ushort wProcessorArchitecture;
		public ushort wReserved;
		public uint dwPageSize;
		public IntPtr lpMinimumApplicationAddress;
		public IntPtr lpMaximumApplicationAddress;
		public IntPtr dwActiveProcessorMask;
		public uint dwNumberOfProcessors;
		public uint dwProcessorType;
		public uint dwAllocationGranularity;
		public ushort wProcessorLevel;
		public ushort wProcessorRevision;
	}
	public static class User32
	{
		public const int WM_NCHITTEST = 132;
		public const int WM_NCPAINT = 133;
		public const int WM_ACTIVATEAPP = 28;
		/// <summary>
		/// Returning HTCAPTION instead of HTCLIENT as the WM_NCHITTEST result makes Windows treat
		/// that point as the title bar.
		/// </summary>
		public const int HTCLIENT = 1;
		public const int HTCAPTION = 2;
		public const int EM_REPLACESEL = 194;
		public const int CS_NOCLOSE = 512;
		public const int CS_DROPSHADOW = 131072;
		public const int SC_CLOSE = 61536;
		/// <summary>
		/// Flags combine by OR: MF_BYCOMMAND | MF_GRAYED gives 0 | 1 = 1, which names the item by
		/// its command ID, such as SC_CLOSE, and grays it.
		/// </summary>
		public const int MF_ENABLED = 0;
		public const int MF_GRAYED = 1;
		public const int MF_DISABLED = 2;
		public const int MF_BYCOMMAND = 0;
		[DllImport("user32", EntryPoint = "GetDesktopWindow")]
		public static extern IntPtr GetDesktopWindow();
		[DllImport("user32", EntryPoint = "GetWindowThreadProcessId")]
		public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);
		/// <summary>
		/// The A variants take ANSI strings; SendMessageW is the Unicode form for messages that
		/// carry text, such as EM_REPLACESEL.
		/// </summary>
		[DllImport("user32", EntryPoint = "FindWindowA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr FindWindowA([MarshalAs(UnmanagedType.LPStr)] string lpClassName, [MarshalAs(UnmanagedType.LPStr)] string lpWindowName);
		[DllImport("user32", EntryPoint = "FindWindowExA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr FindWindowExA(IntPtr hWndParent, IntPtr hWndChildAfter, [MarshalAs(UnmanagedType.LPStr)] string lpszClass, [MarshalAs(UnmanagedType.LPStr)] string lpszWindow);
		[DllImport("user32", EntryPoint = "SendMessageA", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern int SendMessageA(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);
		[DllImport("user32", EntryPoint = "SendMessageW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int SendMessageW(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);
		/// <summary>
		/// With bRevert false, this returns a handle to the window menu that EnableMenuItem can
		/// then change.
		/// </summary>
		[DllImport("user32", EntryPoint = "GetSystemMenu")]
		public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
		[DllImport("user32", EntryPoint = "EnableMenuItem")]
		public static extern int EnableMenuItem(IntPtr hMenu, int uIDEnableItem, int uEnable);
	}
}
