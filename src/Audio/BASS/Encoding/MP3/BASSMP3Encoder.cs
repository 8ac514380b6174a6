/*
 * Starts MP3 file encoding through the native bassenc_mp3 library for a BASS track. The
 * constructor keeps the bassenc_mp3 handle, gives the core encoder handle to the base class, and
 * checks the library version. CreateEncodeTrack uses the string form of BASSMP3EncodeParams as the
 * encoder options, picks the Unicode or ANSI entry point, and wraps the native handle that comes
 * back. DoDispose frees bassenc_mp3 before the base class cleans up.
 */
namespace Bribenia.Audio.BASS.Encoding.MP3
{
  using System;
  using System.Runtime.InteropServices;

  using Bribenia.Audio.Encoding;

  public class BASSMP3Encoder : BASSAudioEncoder
  {
    [DllImport("bassenc_mp3", EntryPoint = "BASS_Encode_MP3_GetVersion")]
    static extern int BASS_Encode_MP3_GetVersion();

    [DllImport("bassenc_mp3", EntryPoint = "BASS_Encode_MP3_StartFile")]
    static extern int BASS_Encode_MP3_StartFileW(int handle, [In, MarshalAs(UnmanagedType.LPWStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPWStr)] string filename);

    [DllImport("bassenc_mp3", EntryPoint = "BASS_Encode_MP3_StartFile")]
    static extern int BASS_Encode_MP3_StartFileA(int handle, [In, MarshalAs(UnmanagedType.LPStr)] string options, int flags, [In, MarshalAs(UnmanagedType.LPStr)] string filename);

    /// <summary>
    /// The handle of the loaded bassenc_mp3 library, freed in DoDispose when it is not zero.
    /// </summary>
    nint NativeHandle { get; }

    public BASSMP3Encoder(nint nativeHandle, nint nativeHandleMp3)
      : base(nativeHandle)
    {
      this.NativeHandle = nativeHandleMp3;
      if (this.NativeHandle == IntPtr.Zero) {
        throw new Exception("Unable to load BASSenc_mp3 library.");
      }

      // Check BASSenc_mp3 library version
      var testMp3 = BASS_Encode_MP3_GetVersion();

      BASSHelpers.PrintVersion("BASSenc_mp3", testMp3);
      // When the version check fails, the constructor throws without calling Dispose.
      if (!BASSHelpers.CheckVersion(testMp3)) {
        throw new Exception("Invalid BASSenc_mp3 library version detected.");
      }
    }

    /// <summary>
    /// The track must be a BASSAudioTrack, which provides the stream Handle. The parameters must be
    /// BASSMP3EncodeParams, whose ToString supplies the options.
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

      var mp3Params = parameters as BASSMP3EncodeParams;
      if (!(parameters is BASSMP3EncodeParams)) {
        throw new ArgumentException("Parameters must be BASSMP3 parameters.", nameof(parameters));
      }

      var options = mp3Params.ToString();
      var flags = 33;

      // With Unicode support the wide entry point is used and BASS_UNICODE is added to the flags.
      // Otherwise the ANSI entry point gets the flags unchanged.
      var encoderHandle = RuntimeInfo.HasUnicodeSupport ?
        BASS_Encode_MP3_StartFileW(bassTrack.Handle, options, flags | BASS_UNICODE, parameters.Path) :
        BASS_Encode_MP3_StartFileA(bassTrack.Handle, options, flags, parameters.Path);
      // A zero handle signals failure, and the native error is raised through
      // BASSHelpers.ThrowOnError.
      if (encoderHandle == 0) {
        BASSHelpers.ThrowOnError();
      }

      return new BASSAudioEncodeTrack(track, parameters, encoderHandle);
    }

    protected override void DoDispose()
    {
      if (this.NativeHandle != IntPtr.Zero) {
        NativeLibrary.Free(this.NativeHandle);
      }

      base.DoDispose();
    }

  }
}
