namespace Bribenia.Audio.Encoding
{
  using System;

  public interface IAudioEncoder : IDisposable
  {
    /// <summary>
    /// Prepares encoding a track opened for decoding into the parameters' destination; the
    /// encode runs with IAudioEncodeTrack.StartEncode.
    /// </summary>
    IAudioEncodeTrack CreateEncodeTrack(IAudioTrack track, AudioEncodeParams parameters);
  }
}
