/*
 * Starts Ogg Vorbis file encoding for BASS tracks through the bassenc_ogg add-on. The constructor
 * passes the base encoder library handle to the base class, keeps the add-on handle, and checks
 * the add-on version before any encoding. CreateEncodeTrack checks the track and parameter types,
 * starts native encoding to parameters.Path and wraps the returned handle. DoDispose frees the
 * add-on handle, then runs the base cleanup.
 */
namespace Bribenia.Audio.BASS.Encoding.Ogg
{
    using System;
    using System.Runtime.InteropServices;
    using Bribenia.Audio.Encoding;

    public class BASSOggEncoder : BASSAudioEncoder
    {
        [DllImport("bassenc_ogg")]
        private static extern int BASS_Encode_OGG_GetVersion();

        /// <summary>
        /// Both imports bind the same native StartFile export and differ only in string
        /// marshalling: UTF-16 here, ANSI below.
        /// </summary>
        [DllImport("bassenc_ogg", EntryPoint = "BASS_Encode_OGG_StartFile")]
        private static extern int BASS_Encode_OGG_StartFileW(int handle, [In, MarshalAs(UnmanagedType.LPWStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport("bassenc_ogg", EntryPoint = "BASS_Encode_OGG_StartFile")]
        private static extern int BASS_Encode_OGG_StartFileA(int handle, [In, MarshalAs(UnmanagedType.LPStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPStr)] string filename);

        /// <summary>
        /// Handle of the loaded bassenc_ogg library, kept apart from the base handle so DoDispose
        /// can free it.
        /// </summary>
        private nint NativeHandle { get; }

        public BASSOggEncoder(nint nativeHandle, nint nativeHandleOgg)
            : base(nativeHandle)
        {
            this.NativeHandle = nativeHandleOgg;

            // Checked before the version query, which is the first call into the add-on.
            if (this.NativeHandle == IntPtr.Zero)
            {
                throw new Exception("Unable to load BASSenc_ogg library.");
            }

            var version = BASS_Encode_OGG_GetVersion();

            BASSHelpers.PrintVersion("BASSenc_ogg", version);

            if (!BASSHelpers.CheckVersion(version))
            {
                // No caller gets this encoder to dispose, so both libraries are freed here.
                this.Dispose();
                throw new Exception("Invalid BASSenc_ogg library version detected.");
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

            var bassparams = parameters as BASSOggEncodeParams;

            // Any other parameter type throws here, so bassparams is non-null once past this
            // check.
            if (!(parameters is BASSOggEncodeParams))
            {
                throw new ArgumentException("Parameters must be BASSOgg parameters.", nameof(parameters));
            }
            
            // The options text handed to the native call is the string form of the Ogg parameter
            // object.
            var options = bassparams.ToString();
            var flags = 33;
            // With Unicode support the wide entry point is called and BASS_UNICODE is added to the
            // flags; otherwise the ANSI entry point gets the flags unchanged.
            var handle = RuntimeInfo.HasUnicodeSupport
                             ? BASS_Encode_OGG_StartFileW(bassTrack.Handle, options, flags | BASS_UNICODE, parameters.Path)
                             : BASS_Encode_OGG_StartFileA(bassTrack.Handle, options, flags, parameters.Path);

            // A zero handle means the native start failed, and the error is passed to
            // BASSHelpers.ThrowOnError.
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
