using System;
using System.Runtime.InteropServices;
namespace Bribenia.Windows
{
	/// <summary>
	/// Desktop Window Manager calls; FormBase makes them only where composition exists.
	/// </summary>
	public static class DWMAPI
	{
		[DllImport("dwmapi", EntryPoint = "DwmSetWindowAttribute")]
		public static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);
		[DllImport("dwmapi", EntryPoint = "DwmExtendFrameIntoClientArea")]
		public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);
	}
}
