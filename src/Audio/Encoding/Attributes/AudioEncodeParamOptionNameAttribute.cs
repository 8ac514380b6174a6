namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// Offers an enum value as an option, shown under this name; values without it are not offered.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public sealed class AudioEncodeParamOptionNameAttribute : Attribute
  {
    public string Name { get; }

    public AudioEncodeParamOptionNameAttribute(string name)
    {
      this.Name = name;
    }
  }
}
