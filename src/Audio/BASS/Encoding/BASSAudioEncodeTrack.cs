/*
 * Drives one encode. StartEncode rewinds a decode-only BASSAudioTrack, unpauses the encoder
 * attached to it, and pulls the stream in 64 KiB blocks until the stream ends, StopEncode is
 * called, or the encoder stops. It returns true only when the encode was not cancelled and the
 * encoder is still active at the end. The finally block stops and clears the encoder handle in
 * every case, so a second StartEncode fails on a zero handle and a later Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using Bribenia.Audio.Encoding;

namespace Bribenia.Audio.BASS.Encoding;

/// <summary>
/// A started (paused) BASSenc encoder on a track opened for decoding. Encoding reads the track
/// from its start to its end; every block read passes through the encoder.
/// </summary>
public class BASSAudioEncodeTrack : IAudioEncodeTrack
{
    const int BASS_ERROR_ENDED = 45;
    const int BLOCK_SIZE = 65536;

    [DllImport("bass")]
    static extern int BASS_ChannelGetData(int handle, [Out] byte[] buffer, int length);

    [DllImport("bass")]
    static extern int BASS_ErrorGetCode();

    [DllImport("bassenc")]
    static extern bool BASS_Encode_SetPaused(int handle, bool paused);

    [DllImport("bassenc")]
    static extern int BASS_Encode_IsActive(int handle);

    [DllImport("bassenc")]
    static extern bool BASS_Encode_Stop(int handle);

    public IAudioTrack Track { get; }

    public AudioEncodeParams Parameters { get; }

    public int EncoderHandle { get; private set; }

    public bool IsEncoding { get; private set; }

    public bool WasCancelled { get; private set; }

    public BASSAudioEncodeTrack(IAudioTrack track, AudioEncodeParams parameters, int encoderHandle)
    {
        Track = track ?? throw new ArgumentNullException(nameof(track));
        Parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        EncoderHandle = encoderHandle;
    }

    public bool StartEncode(Action<long, long> progress)
    {
        // The track must be a BASSAudioTrack, because its stream handle is what gets read.
        var handle = ((BASSAudioTrack)Track).Handle;
        WasCancelled = false;
        IsEncoding = true;
        try
        {
            // The track is rewound so the whole of it is encoded, even if it was read before.
            Track.Position = TimeSpan.Zero;
            if (!BASS_Encode_SetPaused(EncoderHandle, false))
                BASSHelpers.ThrowOnError();
            var length = Track.Duration.Ticks;
            var buffer = new byte[BLOCK_SIZE];
            while (!WasCancelled)
            {
                // A result of -1 with BASS_ERROR_ENDED is the normal end. Any other error throws,
                // and the encoder is still stopped by the finally block.
                if (BASS_ChannelGetData(handle, buffer, buffer.Length) == -1)
                {
                    if (BASS_ErrorGetCode() == BASS_ERROR_ENDED)
                        break;
                    BASSHelpers.ThrowOnError();
                }
                // The encoder stopped by itself, e.g. its output could not be written.
                if (BASS_Encode_IsActive(EncoderHandle) == 0)
                    return false;
                // Progress is reported in ticks of position and duration. For example, 30 s into a
                // 120 s track gives 300000000 of 1200000000.
                progress?.Invoke(Track.Position.Ticks, length);
            }
            return !WasCancelled && BASS_Encode_IsActive(EncoderHandle) != 0;
        }
        finally
        {
            BASS_Encode_Stop(EncoderHandle);
            EncoderHandle = 0;
            IsEncoding = false;
        }
    }

    /// <summary>
    /// This only sets a flag. The loop checks it before reading each block, so cancelling takes
    /// effect after the current block and makes StartEncode return false.
    /// </summary>
    public void StopEncode() => WasCancelled = true;

    public void Dispose()
    {
        if (EncoderHandle != 0)
            BASS_Encode_Stop(EncoderHandle);
        EncoderHandle = 0;
    }
}
