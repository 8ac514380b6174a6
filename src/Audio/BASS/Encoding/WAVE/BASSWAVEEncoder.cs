using System;
using System.Runtime.InteropServices;
using Bribenia.Audio.Encoding;

namespace Bribenia.Audio.BASS.Encoding.WAVE;

public class BASSWAVEEncoder : BASSAudioEncoder
{
    /// <summary>
    /// Start encoding with a Unicode specification (only on devices that support it)
    /// </summary>
    [DllImport("bassenc", EntryPoint = "BASS_Encode_Start")]
    // ReSharper disable once InconsistentNaming
    static extern int BASS_Encode_StartW(int handle, [In] [MarshalAs(UnmanagedType.LPWStr)] string? cmdline, int flags, nint proc, nint user);
    
    /// <summary>
    /// Start encoding with ANSI specification
    /// </summary>
    [DllImport("bassenc", EntryPoint = "BASS_Encode_Start")]
    // ReSharper disable once InconsistentNaming
    static extern int BASS_Encode_StartA(int handle, [In] [MarshalAs(UnmanagedType.LPStr)] string? cmdline, int flags, nint proc, nint user);

    protected virtual int BaseFlags => 0;

    public BASSWAVEEncoder(nint nativeHandle) : base(nativeHandle)
    {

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
            throw new ArgumentException("Track must be a BASS track.", nameof(track));
        var encodeParams = parameters as BASSWAVEEncodeParams;
        // The type test is on parameters, so encodeParams cannot be null after it; that is why the
        // dereference below uses the null-forgiving operator.
        if (parameters is not BASSWAVEEncodeParams)
            throw new ArgumentException("Parameters must be BASSWAVE parameters", nameof(parameters));

        // Every encoder starts from the two high flag bits, and a subclass adds its own through
        // BaseFlags; the bit depth below is then ORed in on top.
        var flags = 0b1100000 | BaseFlags;

        // Each depth sets its own low bits. Auto and any unlisted value get the same bits,
        // so a bit depth is always given.
        flags |= encodeParams!.BitDepth switch
        {
            BASSWAVEEncodeParams.WAVEBitDepth.BD8Bit      => 0b0000010,
            BASSWAVEEncodeParams.WAVEBitDepth.BD16Bit     => 0b0000100,
            BASSWAVEEncodeParams.WAVEBitDepth.BD24Bit     => 0b0000110,
            BASSWAVEEncodeParams.WAVEBitDepth.BD32Bit     => 0b0001000,
            BASSWAVEEncodeParams.WAVEBitDepth.Auto        => 0b0001110,
            _ => 0b0001110
        };

        // The Unicode entry point gets BASS_UNICODE added to the flags; the ANSI one gets the
        // flags unchanged.
        var handle = RuntimeInfo.HasUnicodeSupport
            ? BASS_Encode_StartW(bassTrack.Handle, parameters.Path,
                flags | BASS_UNICODE, IntPtr.Zero, IntPtr.Zero)
            : BASS_Encode_StartA(bassTrack.Handle, parameters.Path,
                flags, IntPtr.Zero, IntPtr.Zero);

        // A zero handle means the start failed; ThrowOnError turns the library error into an
        // exception.
        if (handle == 0)
        {
            BASSHelpers.ThrowOnError();
        }

        // Return a track
        return new BASSAudioEncodeTrack(track, parameters, handle);
    }
}
