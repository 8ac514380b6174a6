namespace Bribenia.Audio
{
    using System;
    using Bribenia.Audio.Encoding;

    /// <summary>
    /// A playback engine: devices, soundfonts, tracks and the encoders it offers.
    /// </summary>
    public interface IAudioPlayer : IDisposable
    {
        float MinimumSpeed { get; }

        float MaximumSpeed { get; }

        IAudioDevice OutputDevice { get; }

        IAudioDevice[] GetDevices();

        /// <summary>
        /// Moves output, and the tracks that play, to the device.
        /// </summary>
        void ChangeDevice(IAudioDevice device);

        /// <summary>
        /// Replaces the soundfonts of every track, open or opened later.
        /// </summary>
        void LoadSoundFonts(Uri[] soundFonts);

        /// <summary>
        /// Opens a file for playing, or for decoding when it is to be encoded.
        /// </summary>
        IAudioTrack LoadTrack(string path, bool decode = false);

        /// <summary>
        /// The encoders whose libraries are present.
        /// </summary>
        AudioEncoderInfo[] GetEncoders();
    }
}
