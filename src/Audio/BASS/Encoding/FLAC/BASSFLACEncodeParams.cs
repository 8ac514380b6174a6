/*
 * Holds the FLAC encoder settings and turns them into the option string handed to the native
 * encoder. The enums list the values a user can pick, and the attributes label each value for
 * display. The field attributes give each property a caption, a control type and an order.
 * ToString reads the settings together with the inherited Tags and writes one space-terminated
 * switch for each setting that is set.
 */
namespace Bribenia.Audio.BASS.Encoding.FLAC
{
  using System.IO;
  using System.Text;
  using Bribenia.Audio.Encoding;
  using Bribenia.Audio.Encoding.Attributes;

  public class BASSFLACEncodeParams : AudioEncodeParams
  {
    /// <summary>
    /// Unspecified, Fast and Best sit at the ends of the int range, so they can never clash with
    /// the numeric levels 0 to 8.
    /// </summary>
    public enum FLACCompression
    {
      Unspecified = int.MinValue,
      Fast = -2147483647,
      Best = int.MaxValue,

      [AudioEncodeParamOptionName("Level 0")]
      C0 = 0,
      [AudioEncodeParamOptionName("Level 1")]
      C1 = 1,
      [AudioEncodeParamOptionName("Level 2")]
      C2 = 2,
      [AudioEncodeParamOptionName("Level 3")]
      C3 = 3,
      [AudioEncodeParamOptionName("Level 4")]
      C4 = 4,
      [AudioEncodeParamOptionName("Level 5")]
      C5 = 5,
      [AudioEncodeParamOptionName("Level 6")]
      C6 = 6,
      [AudioEncodeParamOptionName("Level 7")]
      C7 = 7,
      [AudioEncodeParamOptionName("Level 8")]
      C8 = 8,
    }

    /// <summary>
    /// Unspecified is 0, which is the enum's default value, so a BlockSize that is never assigned
    /// means no block size switch is written.
    /// </summary>
    public enum FLACBlockSize
    {
      Unspecified = 0,

      [AudioEncodeParamOptionName("192 samples")]
      BS192 = 192,
      [AudioEncodeParamOptionName("256 samples")]
      BS256 = 256,
      [AudioEncodeParamOptionName("512 samples")]
      BS512 = 512,
      [AudioEncodeParamOptionName("576 samples")]
      BS576 = 576,
      [AudioEncodeParamOptionName("1024 samples")]
      BS1024 = 1024,
      [AudioEncodeParamOptionName("1152 samples")]
      BS1152 = 1152,
      [AudioEncodeParamOptionName("2048 samples")]
      BS2048 = 2048,
      [AudioEncodeParamOptionName("2304 samples")]
      BS2304 = 2304,
      [AudioEncodeParamOptionName("4096 samples")]
      BS4096 = 4096,
      [AudioEncodeParamOptionName("4608 samples")]
      BS4608 = 4608
    }

    /// <summary>
    /// The third argument orders the fields: Destination at 1, then Compression at 100, Block size
    /// at 200 and Verify at 300.
    /// </summary>
    [AudioEncodeParamField("Compression", AudioEncodeParamFieldType.EnumSlider, 100)]
    public FLACCompression Compression { get; set; } = FLACCompression.C4;

    [AudioEncodeParamField("Verify output", AudioEncodeParamFieldType.CheckBox, 300)]
    public bool Verify { get; set; } = true;

    [AudioEncodeParamField("Block size", AudioEncodeParamFieldType.EnumSlider, 200)]
    public FLACBlockSize BlockSize { get; set; }

    /// <summary>
    /// Each switch ends with a space, so the result has a trailing space and is empty when nothing
    /// is set. With the defaults (Verify on, BlockSize Unspecified, C4) and no Tags, it yields "-V
    /// -4 ".
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();

      if (this.Verify) {
        builder.Append("-V ");
      }

      if (this.BlockSize != FLACBlockSize.Unspecified) {
        builder.AppendFormat("--blocksize={0} ", (int)this.BlockSize);
      }

      // Fast and Best become named switches. Any other value is cast to its number, so C8 gives
      // "-8 ".
      if (this.Compression != FLACCompression.Unspecified) {
        if (this.Compression == FLACCompression.Fast) {
          builder.Append("--fast ");
        }
        else if(this.Compression == FLACCompression.Best) {
          builder.Append("--best ");
        }
        else {
          builder.AppendFormat("-{0} ", (int)this.Compression);
        }
      }

      if (this.Tags != null) {
        // The cover is added only when the path points at an existing file. A double quote inside
        // a value is escaped with a backslash, so a title of Say "Hi" becomes -T "TITLE=Say
        // \"Hi\"".
        if (!string.IsNullOrEmpty(this.Tags.TrackCover) && File.Exists(this.Tags.TrackCover)) {
          builder.AppendFormat("--picture \"{0}\" ", this.Tags.TrackCover.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackTitle)) {
          builder.AppendFormat("-T \"TITLE={0}\" ", this.Tags.TrackTitle.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackArtist)) {
          builder.AppendFormat("-T \"ARTIST={0}\" ", this.Tags.TrackArtist.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackAlbum)) {
          builder.AppendFormat("-T \"ALBUM={0}\" ", this.Tags.TrackAlbum.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackComment)) {
          builder.AppendFormat("-T \"COMMENT={0}\" ", this.Tags.TrackComment.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackGenre)) {
          builder.AppendFormat("-T \"GENRE={0}\" ", this.Tags.TrackGenre.Replace("\"", "\\\""));
        }
        // A year outside 1 to 9999 or a track number outside 1 to 255, including 0, is left out.
        if (this.Tags.TrackYear is >= 1 and <= 9999) {
          builder.AppendFormat("-T \"DATE={0}\" ", this.Tags.TrackYear);
        }
        if (this.Tags.TrackNumber is >= 1 and <= 255) {
          builder.AppendFormat("-T \"TRACKNUMBER={0}\" ", this.Tags.TrackNumber);
        }
      }

      return builder.ToString();
    }
  }
}
