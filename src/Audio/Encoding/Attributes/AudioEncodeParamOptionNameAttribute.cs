namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// The name under which an enum value is offered; a value without it shows its own name.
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
