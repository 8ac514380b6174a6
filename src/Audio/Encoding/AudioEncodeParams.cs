/*
 * Base settings shared by every encoder: the destination path, shown as the first field, and
 * optional tags that format-specific subclasses read.
 */
namespace Bribenia.Audio.Encoding
{
  using Bribenia.Audio.Encoding.Attributes;

  public class AudioEncodeParams
  {
    [AudioEncodeParamField("Destination", AudioEncodeParamFieldType.FilePath, 1)]
    [AudioEncodeParamPath(AudioEncodeParamPathType.Destination)]
    public string Path { get; set; }

    public AudioEncodeTags Tags { get; set; }

    public AudioEncodeParams()
    {
    }

    /// <summary>
    /// A null or empty Path fails validation. Subclasses can override this to add their own checks.
    /// </summary>
    public virtual bool ValidateParams() => !string.IsNullOrEmpty(this.Path);
  }
}
