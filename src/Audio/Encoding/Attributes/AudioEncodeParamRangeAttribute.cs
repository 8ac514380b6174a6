namespace Bribenia.Audio.Encoding.Attributes
{
  using System;

  /// <summary>
  /// The values that a number slider steps through, in order.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AudioEncodeParamRangeAttribute : Attribute
  {
    public double[] Range { get; }

    public AudioEncodeParamRangeAttribute(params double[] range)
    {
      this.Range = range;
    }
  }
}
