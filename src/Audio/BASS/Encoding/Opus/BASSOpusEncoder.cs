/*
 * Starts Opus file encoding for BASS tracks through the bassenc_opus add-on. The constructor hands
 * the base encoder library handle to the base class, stores the add-on handle, and rejects a zero
 * handle or a version that BASSHelpers.CheckVersion refuses. CreateEncodeTrack requires a BASS
 * track and Opus parameters, starts native encoding to parameters.Path and wraps the encoder
 * handle it returns. DoDispose frees the add-on handle before calling the base cleanup.
 */
namespace Bribenia.Audio.BASS.Encoding.Opus
{
    using System;
    using System.Runtime.InteropServices;
    using Bribenia.Audio.Encoding;

    public class BASSOpusEncoder : BASSAudioEncoder
    {
        [DllImport("bassenc_opus")]
        private static extern int BASS_Encode_OPUS_GetVersion();

        /// <summary>
        /// Same native export as the next import, bound once with UTF-16 strings and once with ANSI
        /// strings.
        /// </summary>
        [DllImport("bassenc_opus", EntryPoint = "BASS_Encode_OPUS_StartFile")]
        private static extern int BASS_Encode_OPUS_StartFileW(int handle, [In, MarshalAs(UnmanagedType.LPWStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport("bassenc_opus", EntryPoint = "BASS_Encode_OPUS_StartFile")]
        private static extern int BASS_Encode_OPUS_StartFileA(int handle, [In, MarshalAs(UnmanagedType.LPStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPStr)] string filename);

        /// <summary>
        /// Handle of the loaded bassenc_opus library, which DoDispose frees separately from the
        /// base library.
        /// </summary>
        private nint NativeHandle { get; }

        public BASSOpusEncoder(nint nativeHandle, nint nativeHandleOpus)
            : base(nativeHandle)
        {
            this.NativeHandle = nativeHandleOpus;

            // A zero add-on handle is refused before BASS_Encode_OPUS_GetVersion calls into the
            // library.
            if (this.NativeHandle == IntPtr.Zero)
            {
                throw new Exception("Unable to load BASSenc_opus library.");
            }

            var version = BASS_Encode_OPUS_GetVersion();

            BASSHelpers.PrintVersion("BASSenc_opus", version);

            if (!BASSHelpers.CheckVersion(version))
            {
                throw new Exception("Invalid BASSenc_opus library version detected.");
            }
        }

        public override IAudioEncodeTrack CreateEncodeTrack(IAudioTrack track, AudioEncodeParams parameters)
        {
            if (track == null)
            {
                throw new ArgumentNullException(nameof(track));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var bassTrack = track as BASSAudioTrack;

            if (bassTrack == null)
            {
                throw new ArgumentException("Track must be a BASS track.", nameof(track));
            }

            var bassparams = parameters as BASSOpusEncodeParams;

            // Rejects any other parameter type, so bassparams is non-null from here on.
            if (!(parameters is BASSOpusEncodeParams))
            {
                throw new ArgumentException("Parameters must be BASSOpus parameters.", nameof(parameters));
            }

            var options = bassparams.ToString();
            var flags = 33;
            // The wide entry point also gets BASS_UNICODE in its flags; the ANSI call passes the
            // flags as they are.
            var handle = RuntimeInfo.HasUnicodeSupport
                             ? BASS_Encode_OPUS_StartFileW(bassTrack.Handle, options, flags | BASS_UNICODE, parameters.Path)
                             : BASS_Encode_OPUS_StartFileA(bassTrack.Handle, options, flags, parameters.Path);

            // The native call returns zero on failure, and BASSHelpers.ThrowOnError then handles
            // the error.
            if (handle == 0)
            {
                BASSHelpers.ThrowOnError();
            }

            return new BASSAudioEncodeTrack(track, parameters, handle);
        }

        protected override void DoDispose()
        {
            if (NativeHandle != IntPtr.Zero)
            {
                NativeLibrary.Free(this.NativeHandle);
            }

            base.DoDispose();
        }
    }
}
