using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Bribenia.Windows
{
	/// <summary>
	/// Options of IFileOpenDialog.SetOptions.
	/// </summary>
	[Flags]
	public enum FOS : uint
	{
		FOS_PICKFOLDERS = 0x20,
		FOS_FORCEFILESYSTEM = 0x40,
	}
	[ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
	internal class FileOpenDialogRCW
	{
	}
	/// <summary>
	/// The Vista folder picker. Creating it throws COMException where the class is not
	/// registered, and DllNotFoundException where there is no COM at all (Mono).
	/// </summary>
	public class ModernFolderBrowserDialog
	{
		public string Title { get; set; }
		public bool ForceFileSystem { get; set; }
		public string SelectedPath { get; set; }
		/// <returns>True when a folder was picked.</returns>
		public bool ShowDialog(IWin32Window owner)
		{
			var dialog = (IFileOpenDialog)new FileOpenDialogRCW();
			try
			{
				if (!string.IsNullOrEmpty(SelectedPath)
					&& Shell32.SHCreateItemFromParsingName(SelectedPath, null, typeof(IShellItem).GUID, out IShellItem folder) >= 0)
					dialog.SetFolder(folder);
				dialog.SetOptions(FOS.FOS_PICKFOLDERS | (ForceFileSystem ? FOS.FOS_FORCEFILESYSTEM : 0));
				if (Title != null)
					dialog.SetTitle(Title);
				if (dialog.Show(owner?.Handle ?? IntPtr.Zero) < 0 || dialog.GetResult(out IShellItem result) < 0
					|| result.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out string path) < 0)
					return false;
				SelectedPath = path;
				return true;
			}
			finally
			{
				Marshal.ReleaseComObject(dialog);
			}
		}
	}
}
