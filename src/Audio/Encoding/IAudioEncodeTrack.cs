namespace Bribenia.Audio.Encoding
{
  using System;

  public interface IAudioEncodeTrack : IDisposable
  {
    bool IsEncoding { get; }

    bool WasCancelled { get; }

    /// <summary>
    /// Encodes the whole track, blocking, and reports (position, total) as it goes. Returns false
    /// when cancelled or when the encoder stopped by itself.
    /// </summary>
    bool StartEncode(Action<long, long> progress);

    /// <summary>
    /// Cancels a running encode.
    /// </summary>
    void StopEncode();
  }
}
