namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// The least and greatest value that a number box takes.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AudioEncodeParamNumberBoxAttribute : Attribute
  {
    public double MinimumValue { get; }

    public double MaximumValue { get; }

    public AudioEncodeParamNumberBoxAttribute(double minimumValue, double maximumValue)
    {
      this.MinimumValue = minimumValue;
      this.MaximumValue = maximumValue;
    }
  }
}
