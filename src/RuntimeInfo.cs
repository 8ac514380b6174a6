using System;
using System.IO;

namespace Bribenia {
    /// <summary>
    /// What the program runs on, read from Environment.OSVersion. Off Windows none of the Windows
    /// answers is true.
    /// </summary>
    public static class RuntimeInfo {
        private static readonly OperatingSystem OS = Environment.OSVersion;

        public static bool IsWinNT => OS.Platform == PlatformID.Win32NT;

        public static bool IsWin9x => OS.Platform == PlatformID.Win32Windows;

        public static bool IsWin2kOrNewer => IsWinNT && OS.Version.Major >= 5;

        public static bool IsWin2kOrOlder => IsWin9x || (IsWinNT && OS.Version < new Version(5, 1));

        /// <summary>
        /// Desktop composition (DWM) came with Windows Vista.
        /// </summary>
        public static bool HasWindowsComposition => IsWinNT && OS.Version.Major >= 6;

        /// <summary>
        /// The wide-string (W) entry points exist on NT only.
        /// </summary>
        public static bool HasUnicodeSupport => IsWinNT;

        /// <summary>
        /// Every processor that the runtime runs on has an FPU.
        /// </summary>
        public static bool HasHardwareFloat => true;

        /// <summary>
        /// Folder of the native libraries: the program's own folder.
        /// </summary>
        public static string LibraryPath => Path.GetDirectoryName(typeof(RuntimeInfo).Assembly.Location);
    }
}
