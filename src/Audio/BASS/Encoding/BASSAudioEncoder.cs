using System;
using System.Runtime.InteropServices;
using Bribenia.Audio.Encoding;

namespace Bribenia.Audio.BASS.Encoding;

/// <summary>
/// An encoder on BASSenc, owning the handle of the loaded BASSenc library until disposed.
/// </summary>
public abstract class BASSAudioEncoder : IAudioEncoder
{
    /// <summary>
    /// Strings are UTF-16.
    /// </summary>
    protected const int BASS_UNICODE = unchecked((int)0x80000000);

    /// <summary>
    /// Writes an AIFF header rather than a WAV one.
    /// </summary>
    protected const int BASS_ENCODE_AIFF = 0x4000;

    [DllImport("bassenc")]
    static extern int BASS_Encode_GetVersion();

    nint NativeHandle { get; set; }

    protected BASSAudioEncoder(nint nativeHandle)
    {
        NativeHandle = nativeHandle;
        if (NativeHandle == IntPtr.Zero)
            throw new Exception("Unable to load BASSenc library.");

        var version = BASS_Encode_GetVersion();
        BASSHelpers.PrintVersion("BASSenc", version);
        if (!BASSHelpers.CheckVersion(version))
            throw new Exception("Invalid BASSenc library version detected.");
    }

    public abstract IAudioEncodeTrack CreateEncodeTrack(IAudioTrack track, AudioEncodeParams parameters);

    public void Dispose()
    {
        DoDispose();
        GC.SuppressFinalize(this);
    }

    protected virtual void DoDispose()
    {
        if (NativeHandle != IntPtr.Zero)
            NativeLibrary.Free(NativeHandle);
        NativeHandle = IntPtr.Zero;
    }
}
