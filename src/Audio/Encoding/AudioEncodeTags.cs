/*
 * Holds the tag values as properties described by attributes. AudioEncodeParamField.GetFields
 * finds each property by its field attribute and sorts by the order number, so the fields show
 * from Title (1) to Cover image (9). TagTypeFieldRules reads the tag bit each property stands for,
 * and the number box and path attributes give the limits and file choice its editor uses.
 */
namespace Bribenia.Audio.Encoding
{
  using Bribenia.Audio.Encoding.Attributes;

  /// <summary>
  /// Tags typed in the export window; an encoder writes those its SupportedTagFields name.
  /// Empty text and zero numbers are left out.
  /// </summary>
  public class AudioEncodeTags
  {
    [AudioEncodeParamField("Title", AudioEncodeParamFieldType.TextBox, 1)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackTitle)]
    public string TrackTitle { get; set; }

    [AudioEncodeParamField("Artist", AudioEncodeParamFieldType.TextBox, 2)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackArtist)]
    public string TrackArtist { get; set; }

    [AudioEncodeParamField("Album", AudioEncodeParamFieldType.TextBox, 3)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackAlbum)]
    public string TrackAlbum { get; set; }

    /// <summary>
    /// The box allows 0 to 9999; without this attribute, NumberBoxFieldRules would fall back to
    /// int.MinValue and int.MaxValue.
    /// </summary>
    [AudioEncodeParamField("Year", AudioEncodeParamFieldType.NumberBox, 4)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackYear)]
    [AudioEncodeParamNumberBox(0, 9999)]
    public int TrackYear { get; set; }

    [AudioEncodeParamField("Track number", AudioEncodeParamFieldType.NumberBox, 5)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackNumber)]
    [AudioEncodeParamNumberBox(0, 255)]
    public int TrackNumber { get; set; }

    /// <summary>
    /// Same 0 to 255 bounds as the track number.
    /// </summary>
    [AudioEncodeParamField("Total tracks", AudioEncodeParamFieldType.NumberBox, 6)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackNumberTotal)]
    [AudioEncodeParamNumberBox(0, 255)]
    public int TrackNumberTotal { get; set; }

    [AudioEncodeParamField("Genre", AudioEncodeParamFieldType.TextBox, 7)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackGenre)]
    public string TrackGenre { get; set; }

    [AudioEncodeParamField("Comment", AudioEncodeParamFieldType.TextBox, 8)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackComment)]
    public string TrackComment { get; set; }

    /// <summary>
    /// A source path, so FilePathFieldRules gives IsSource true and IsDestination false, which
    /// keeps IsRequired false; the filter offers PNG and JPEG images.
    /// </summary>
    [AudioEncodeParamField("Cover image", AudioEncodeParamFieldType.FilePath, 9)]
    [AudioEncodeParamTagType(AudioEncodeTagFields.TrackCover)]
    [AudioEncodeParamPath(AudioEncodeParamPathType.Source, ExtFilter = "Images (*.png;*.jpg;*.jpeg)|*.png;*.jpg;*.jpeg", DefaultExt = "png")]
    public string TrackCover { get; set; }
  }
}
