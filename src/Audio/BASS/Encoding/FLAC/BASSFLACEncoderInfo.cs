/*
 * Describes the FLAC format and creates its encoder. It adds bassenc_flac to the required
 * libraries, lists the tag fields that the FLAC parameters write, and passes both library handles
 * to the encoder's two-handle constructor.
 */
namespace Bribenia.Audio.BASS.Encoding.FLAC
{
  using System;

  using Bribenia.Audio.Encoding;

  public class BASSFLACEncoderInfo : BASSAudioEncoderInfo
  {
    public override string Name {
      get { return "FLAC"; }
    }

    public override string FileExtension {
      get { return "flac"; }
    }

    /// <summary>
    /// MissingLibraries checks both entries. CreateEncoder depends on bassenc_flac being at index
    /// 1.
    /// </summary>
    public override string[] Libraries {
      get {
        return new[] {
                    LIBRARY,
                    "bassenc_flac"
                };
      }
    }

    public override Type EncoderType {
      get { return typeof(BASSFLACEncoder); }
    }

    public override Type EncodeParamsType {
      get { return typeof(BASSFLACEncodeParams); }
    }

    /// <summary>
    /// These are the tags that BASSFLACEncodeParams.ToString turns into switches. Track total is
    /// not listed.
    /// </summary>
    public override AudioEncodeTagFields SupportedTagFields {
      get { return AudioEncodeTagFields.TrackTitle | AudioEncodeTagFields.TrackArtist | AudioEncodeTagFields.TrackAlbum | AudioEncodeTagFields.TrackYear | AudioEncodeTagFields.TrackComment | AudioEncodeTagFields.TrackNumber | AudioEncodeTagFields.TrackGenre | AudioEncodeTagFields.TrackCover; }
    }

    /// <summary>
    /// Activator picks the (nint, nint) constructor: the first argument is the core encoder library
    /// handle, and the second is the bassenc_flac handle from NativeLibrary.Load.
    /// </summary>
    public override IAudioEncoder CreateEncoder() => Activator.CreateInstance(this.EncoderType, this.LoadBassEncLibrary(), NativeLibrary.Load(this.Libraries[1])) as IAudioEncoder;
  }
}
