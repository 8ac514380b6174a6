/*
 * Starts FLAC file encoding through the native bassenc_flac library for a BASS track. The
 * constructor takes the core encoder library handle, which goes to the base class, and an
 * already-loaded bassenc_flac handle, which this class keeps and frees in DoDispose. The
 * constructor checks the library version before any encoding starts. CreateEncodeTrack turns the
 * FLAC parameters into an option string, starts the native encoder on the track's stream, and
 * wraps the returned handle.
 */
namespace Bribenia.Audio.BASS.Encoding.FLAC
{
  using System;
  using System.Runtime.InteropServices;

  using Bribenia.Audio.Encoding;

  public class BASSFLACEncoder : BASSAudioEncoder
  {
    [DllImport("bassenc_flac", EntryPoint = "BASS_Encode_FLAC_GetVersion")]
    static extern int BASS_Encode_FLAC_GetVersion();

    [DllImport("bassenc_flac", EntryPoint = "BASS_Encode_FLAC_StartFile")]
    static extern int BASS_Encode_FLAC_StartFileW(int handle, [In, MarshalAs(UnmanagedType.LPWStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

    [DllImport("bassenc_flac", EntryPoint = "BASS_Encode_FLAC_StartFile")]
    static extern int BASS_Encode_FLAC_StartFileA(int handle, [In, MarshalAs(UnmanagedType.LPStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPStr)] string filename);

    /// <summary>
    /// The handle of the loaded bassenc_flac library. It is only freed when it is not zero.
    /// </summary>
    nint NativeHandle { get; }

    /// <summary>
    /// A zero handle means the library failed to load, and the constructor throws before it makes
    /// any native call.
    /// </summary>
    public BASSFLACEncoder(nint nativeHandle, nint nativeHandleFlac)
      : base(nativeHandle)
    {
      this.NativeHandle = nativeHandleFlac;
      if (this.NativeHandle == IntPtr.Zero) {
        throw new Exception("Unable to load BASSenc_flac library.");
      }

      // Check BASSenc_flac library version
      var testFlac = BASS_Encode_FLAC_GetVersion();

      BASSHelpers.PrintVersion("BASSenc_flac", testFlac);
      if (!BASSHelpers.CheckVersion(testFlac)) {
        // No caller gets this encoder to dispose, so both libraries are freed here.
        this.Dispose();
        throw new Exception("Invalid BASSenc_flac library version detected.");
      }
    }

    /// <summary>
    /// The track must be a BASSAudioTrack, because its Handle is the stream that the native call
    /// encodes. The parameters must be BASSFLACEncodeParams, because their ToString supplies the
    /// command-line options.
    /// </summary>
    public override IAudioEncodeTrack CreateEncodeTrack(IAudioTrack track, AudioEncodeParams parameters)
    {
      if (track == null) {
        throw new ArgumentNullException(nameof(track));
      }
      if (parameters == null) {
        throw new ArgumentNullException(nameof(parameters));
      }

      var bassTrack = track as BASSAudioTrack;
      if (bassTrack == null) {
        throw new ArgumentException("Track must be a BASS track.", nameof(track));
      }

      var flacParams = parameters as BASSFLACEncodeParams;
      if (!(parameters is BASSFLACEncodeParams)) {
        throw new ArgumentException("Parameters must be BASSFLAC parameters.", nameof(parameters));
      }

      var options = flacParams.ToString();
      var flags = 33;
      // On Unicode platforms the wide-string entry point is called and BASS_UNICODE is added to
      // the flags, so the strings are passed as UTF-16. Otherwise the ANSI entry point is called
      // with the unchanged flags.
      var encoderHandle = RuntimeInfo.HasUnicodeSupport ?
        BASS_Encode_FLAC_StartFileW(bassTrack.Handle, options, flags | BASS_UNICODE, parameters.Path) :
        BASS_Encode_FLAC_StartFileA(bassTrack.Handle, options, flags, parameters.Path);
      // A zero encoder handle means the start failed, and BASSHelpers.ThrowOnError is called to
      // report the native error.
      if (encoderHandle == 0) {
        BASSHelpers.ThrowOnError();
      }

      return new BASSAudioEncodeTrack(track, parameters, encoderHandle);
    }

    /// <summary>
    /// The FLAC library is freed first, and then the base class releases its own resources.
    /// </summary>
    protected override void DoDispose()
    {
      if (this.NativeHandle != IntPtr.Zero) {
        NativeLibrary.Free(this.NativeHandle);
      }

      base.DoDispose();
    }

  }
}
