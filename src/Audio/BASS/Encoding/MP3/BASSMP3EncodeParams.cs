/*
 * Holds the MP3 export settings, which the export window shows through the field attributes.
 * ToString turns them, along with any tags, into a LAME option string. Text tags are quoted with
 * their double quotes escaped, and numeric tags are written only within range.
 */
namespace Bribenia.Audio.BASS.Encoding.MP3
{
  using System.IO;
  using System.Text;
  using Bribenia.Audio.Encoding;
  using Bribenia.Audio.Encoding.Attributes;

  public class BASSMP3EncodeParams : AudioEncodeParams
  {
    public enum MP3ChannelMode
    {
      /// <summary>
      /// Zero leaves the mode to the encoder; no -m option is written.
      /// </summary>
      Unspecified = 0,

      [AudioEncodeParamOptionName("Joint stereo")]
      JointStereo = 1,
      [AudioEncodeParamOptionName("Stereo")]
      Stereo = 2,
      [AudioEncodeParamOptionName("Mono")]
      Mono = 3,
    }

    /// <summary>
    /// The slider offers only these bitrates. The default of 192 is one of them.
    /// </summary>
    [AudioEncodeParamField("Bitrate", AudioEncodeParamFieldType.NumberSlider, 100, FormatString = "{0} kbps")]
    [AudioEncodeParamRange(32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320)]
    public int Bitrate { get; set; } = 192;

    [AudioEncodeParamField("Channel mode", AudioEncodeParamFieldType.EnumDropDown, 200)]
    public MP3ChannelMode ChannelMode { get; set; } = MP3ChannelMode.JointStereo;

    /// <summary>
    /// Builds the LAME options; every option ends in a space. Example: defaults with a title give
    /// -b 192 -m j --tt "x" .
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();

      builder.AppendFormat("-b {0} ", this.Bitrate);

      // Unspecified, or any value not listed here, writes no -m option.
      switch (this.ChannelMode) {
        case MP3ChannelMode.JointStereo:
          builder.Append("-m j ");
          break;
        case MP3ChannelMode.Stereo:
          builder.Append("-m s ");
          break;
        case MP3ChannelMode.Mono:
          builder.Append("-m m ");
          break;
      }

      // Without tags, only the bitrate and mode are written, for example "-b 192 -m j ".
      if (this.Tags != null) {
        // A cover is written only if its file exists when the string is built; otherwise it is
        // left out.
        if (!string.IsNullOrEmpty(this.Tags.TrackCover) && File.Exists(this.Tags.TrackCover)) {
          // Each double quote gets a backslash so the value stays one quoted argument. For
          // example, Say "Hi" becomes "Say \"Hi\"".
          builder.AppendFormat("--ti \"{0}\" ", this.Tags.TrackCover.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackTitle)) {
          builder.AppendFormat("--tt \"{0}\" ", this.Tags.TrackTitle.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackArtist)) {
          builder.AppendFormat("--ta \"{0}\" ", this.Tags.TrackArtist.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackAlbum)) {
          builder.AppendFormat("--tl \"{0}\" ", this.Tags.TrackAlbum.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackComment)) {
          builder.AppendFormat("--tc \"{0}\" ", this.Tags.TrackComment.Replace("\"", "\\\""));
        }
        if (!string.IsNullOrEmpty(this.Tags.TrackGenre)) {
          builder.AppendFormat("--tg \"{0}\" ", this.Tags.TrackGenre.Replace("\"", "\\\""));
        }
        // A year outside 1 to 9999, such as 0, is left out.
        if (this.Tags.TrackYear is >= 1 and <= 9999) {
          builder.AppendFormat("--ty {0} ", this.Tags.TrackYear);
        }
        // The total goes with the number only: "3/12".
        if (this.Tags.TrackNumber is >= 1 and <= 255) {
          // A total outside 1 to 255 gives "--tn 3" alone. The second format ignores the extra
          // argument.
          builder.AppendFormat(this.Tags.TrackNumberTotal is >= 1 and <= 255 ? "--tn {0}/{1} " : "--tn {0} ", this.Tags.TrackNumber, this.Tags.TrackNumberTotal);
        }
      }

      return builder.ToString();
    }
  }
}
