/*
 * Declares COM interop bindings for the shell file-open dialog and shell items, plus a shell32
 * import that turns a path into an IShellItem. A caller can create an item with
 * SHCreateItemFromParsingName, give it to the dialog as its folder, and call Show. The choices are
 * then read through GetResult, or through GetResults, whose IShellItemArray yields items via
 * GetCount and GetItemAt. Each item's name comes from GetDisplayName with a SIGDN value. Every
 * method returns a raw HRESULT that callers must check themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace Bribenia.Windows
{
	/// <summary>
	/// Declared as IUnknown-based, so the runtime maps members to vtable slots strictly in
	/// declaration order; reordering, inserting or removing any member shifts every later slot.
	/// </summary>
	[ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFileOpenDialog
	{
		/// <summary>
		/// PreserveSig keeps the HRESULT as the return value instead of turning failures into
		/// exceptions, so zero means success and a negative value means an error.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Show(IntPtr parent);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFileTypes();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFileTypeIndex(int iFileType);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetFileTypeIndex(out int piFileType);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Advise();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Unadvise();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetOptions(FOS fos);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetOptions(out FOS pfos);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetDefaultFolder(IShellItem psi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFolder(IShellItem psi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetFolder(out IShellItem ppsi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetCurrentSelection(out IShellItem ppsi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
		/// <summary>
		/// Meant to be read once Show has returned zero; for a multiple selection, GetResults gives
		/// the whole set.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetResult(out IShellItem ppsi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int AddPlace(IShellItem psi, int alignment);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Close(int hr);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetClientGuid();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int ClearClientData();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetFilter([MarshalAs(UnmanagedType.IUnknown)] object pFilter);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetResults(out IShellItemArray ppenum);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetSelectedItems([MarshalAs(UnmanagedType.IUnknown)] out object ppsai);
	}
	[ComImport, Guid("43826D1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IShellItem
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int BindToHandler();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetParent();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetAttributes();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Compare();
	}
	[ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IShellItemArray
	{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int BindToHandler();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetPropertyStore();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetPropertyDescriptionList();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetAttributes();
		/// <summary>
		/// Used together with GetItemAt to walk a selection: indexes run from zero to the count
		/// minus one, so a count of 3 means indexes 0, 1 and 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetCount(out int pdwNumItems);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetItemAt(int dwIndex, out IShellItem ppsi);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int EnumItems();
	}
	/// <summary>
	/// Values are passed to GetDisplayName unchanged, so each must equal the shell's own constant
	/// for that name.
	/// </summary>
	public enum SIGDN : uint
	{
		SIGDN_NORMALDISPLAY = 0u,
		SIGDN_PARENTRELATIVEPARSING = 2147581953u,
		SIGDN_PARENTRELATIVEFORADDRESSBAR = 2147991553u,
		SIGDN_DESKTOPABSOLUTEPARSING = 2147647488u,
		SIGDN_PARENTRELATIVEEDITING = 2147684353u,
		SIGDN_DESKTOPABSOLUTEEDITING = 2147794944u,
		SIGDN_FILESYSPATH = 2147844096u,
		SIGDN_URL = 2147909632u,
		SIGDN_PARENTRELATIVE = 2148007937u
	}
	public static class Shell32
	{
		/// <summary>
		/// LPStruct marshals the Guid as a pointer to the interface ID the caller wants back; the
		/// result is an HRESULT, and ppv is only usable when it is zero.
		/// </summary>
		[DllImport("shell32", EntryPoint = "SHCreateItemFromParsingName")]
		public static extern int SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem ppv);
	}
}
