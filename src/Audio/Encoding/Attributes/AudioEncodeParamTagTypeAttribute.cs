namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// The tag that a field of AudioEncodeTags holds.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AudioEncodeParamTagTypeAttribute : Attribute
  {
    public AudioEncodeTagFields Field { get; }

    public AudioEncodeParamTagTypeAttribute(AudioEncodeTagFields field)
    {
      this.Field = field;
    }
  }
}
