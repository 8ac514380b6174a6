using System;
using System.Runtime.InteropServices;
using Bribenia.Audio.Encoding;

namespace Bribenia.Audio.BASS.Encoding;

/// <inheritdoc />
/// <summary>
/// Defines encoding properties from the BASSEnc library.
/// </summary>
public abstract class BASSAudioEncoderInfo : AudioEncoderInfo
{
    /// <summary>
    /// The library identifier for BASSEnc.
    /// </summary>
    protected const string LIBRARY = "bassenc";

    /// <inheritdoc />
    public override string[] Libraries => new string[]
    {
        LIBRARY
    };

    /// <summary>
    /// Loads the native BASSEnc library.
    /// </summary>
    /// <returns>A pointer to the loaded library.</returns>
    protected nint LoadBassEncLibrary() => NativeLibrary.Load(LIBRARY);

    /// <inheritdoc />
    public override IAudioEncoder? CreateEncoder() => Activator.CreateInstance(EncoderType!, new object[]
    {
        // The native BASSEnc library handle
        LoadBassEncLibrary()
    }) as IAudioEncoder;
}
