namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// Shows a property in the export window under a name, with an input of the given type, at the
  /// given place in the order.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AudioEncodeParamFieldAttribute : Attribute
  {
    public string Name { get; }

    public AudioEncodeParamFieldType Type { get; }

    public int Order { get; }

    /// <summary>
    /// How a slider's value is shown; {0} is the value.
    /// </summary>
    public string FormatString { get; set; } = "{0}";

    public AudioEncodeParamFieldAttribute(string name, AudioEncodeParamFieldType type, int order)
    {
      this.Name = name;
      this.Type = type;
      this.Order = order;
    }
  }
}
