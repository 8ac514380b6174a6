namespace Bribenia.Audio
{
    using System;

    /// <summary>
    /// An output device as the player lists it; ToString gives the name to show.
    /// </summary>
    public interface IAudioDevice : IEquatable<IAudioDevice>
    {
        string Name { get; }
    }
}
