/*
 * Describes the MP3 format and creates its encoder. It requires bassenc_mp3 in addition to the
 * core library, is offered only on hardware with floating-point support, and gives both library
 * handles to the encoder.
 */
namespace Bribenia.Audio.BASS.Encoding.MP3
{
  using System;

  using Bribenia.Audio.Encoding;

  public class BASSMP3EncoderInfo : BASSAudioEncoderInfo
  {
    public override string Name {
      get { return "MP3"; }
    }

    public override string FileExtension {
      get { return "mp3"; }
    }

    public override Type EncoderType {
      get { return typeof(BASSMP3Encoder); }
    }

    public override Type EncodeParamsType {
      get { return typeof(BASSMP3EncodeParams); }
    }

    /// <summary>
    /// CreateEncoder loads the entry at index 1, so bassenc_mp3 must stay second.
    /// </summary>
    public override string[] Libraries {
      get {
        return new[] {
                    LIBRARY,
                    "bassenc_mp3"
                };
      }
    }

    /// <summary>
    /// This reports MP3 as unavailable on runtimes without hardware floating point.
    /// </summary>
    public override bool IsSupported {
      get { return RuntimeInfo.HasHardwareFloat; }
    }

    /// <summary>
    /// Unlike FLAC, this list includes TrackNumberTotal.
    /// </summary>
    public override AudioEncodeTagFields SupportedTagFields {
      get { return AudioEncodeTagFields.TrackTitle | AudioEncodeTagFields.TrackArtist | AudioEncodeTagFields.TrackAlbum | AudioEncodeTagFields.TrackYear | AudioEncodeTagFields.TrackComment | AudioEncodeTagFields.TrackNumber | AudioEncodeTagFields.TrackNumberTotal | AudioEncodeTagFields.TrackGenre | AudioEncodeTagFields.TrackCover; }
    }

    /// <summary>
    /// This matches BASSMP3Encoder's (nint, nint) constructor: the core encoder library handle
    /// first, then the handle of the newly loaded bassenc_mp3.
    /// </summary>
    public override IAudioEncoder CreateEncoder() => Activator.CreateInstance(this.EncoderType, this.LoadBassEncLibrary(), NativeLibrary.Load(this.Libraries[1])) as IAudioEncoder;
  }
}
