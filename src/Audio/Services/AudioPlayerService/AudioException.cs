namespace Bribenia.Audio.Services.AudioPlayerService
{
    using System;

    /// <summary>
    /// A playback or encoding failure whose message is fit to show the user.
    /// </summary>
    public class AudioException : Exception
    {
        public AudioException(string message)
            : base(message)
        {
        }
    }
}
