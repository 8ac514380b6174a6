using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Bribenia {
    /// <summary>
    /// Loads native libraries from RuntimeInfo.LibraryPath by their short name ("bass").
    /// </summary>
    public static class NativeLibrary {
        private const int RTLD_NOW = 2;

        private static bool OnWindows => RuntimeInfo.IsWinNT || RuntimeInfo.IsWin9x;

        [DllImport("kernel32", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr handle);

        [DllImport("libdl.so.2", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2", EntryPoint = "dlclose")]
        private static extern int dlclose(IntPtr handle);

        /// <summary>
        /// The platform's file name for a library: "bass.dll" on Windows, "libbass.so" elsewhere.
        /// </summary>
        public static string FilePath(string name) =>
            OnWindows ? name + ".dll" : "lib" + name + ".so";

        /// <returns>The library's handle, or IntPtr.Zero when it could not be loaded.</returns>
        public static IntPtr Load(string name) {
            string path = Path.Combine(RuntimeInfo.LibraryPath, FilePath(name));
            try {
                return OnWindows ? LoadLibrary(path) : dlopen(path, RTLD_NOW);
            }
            catch (DllNotFoundException) {
                return IntPtr.Zero;
            }
        }

        public static void Free(IntPtr handle) {
            if (OnWindows)
                FreeLibrary(handle);
            else
                dlclose(handle);
        }
    }
}
