namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// A destination without a filter of its own is the encoder's output, filtered on its file
  /// extension.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AudioEncodeParamPathAttribute : Attribute
  {
    public AudioEncodeParamPathType PathType { get; }

    public string ExtFilter { get; set; }

    public string DefaultExt { get; set; }

    public AudioEncodeParamPathAttribute(AudioEncodeParamPathType pathType)
    {
      this.PathType = pathType;
    }
  }
}
