namespace Bribenia.Audio.Encoding
{
  using System;

  /// <summary>
  /// The tags that an encoder can write, one bit each.
  /// </summary>
  [Flags]
  public enum AudioEncodeTagFields
  {
    None = 0,
    TrackTitle = 1,
    TrackArtist = 2,
    TrackAlbum = 4,
    TrackYear = 8,
    TrackComment = 16,
    TrackNumber = 32,
    TrackNumberTotal = 64,
    TrackGenre = 128,
    TrackCover = 256,
  }
}
