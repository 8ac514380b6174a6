namespace Bribenia.Audio
{
    using System;

    /// <summary>
    /// One opened file, for playing or, when opened for decoding, for encoding.
    /// </summary>
    public interface IAudioTrack : IDisposable
    {
        /// <summary>
        /// The file's name without its folder.
        /// </summary>
        string FileName { get; }

        string LocalPath { get; }

        bool IsPlaying { get; }

        /// <summary>
        /// True once playing reached the end by itself.
        /// </summary>
        bool HasEnded { get; }

        TimeSpan Position { get; set; }

        TimeSpan Duration { get; }

        float Speed { get; set; }

        float Volume { get; set; }

        bool ReverbChorus { get; set; }

        void Play();

        void Pause();

        void Stop();
    }
}
