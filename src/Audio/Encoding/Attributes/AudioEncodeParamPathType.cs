namespace Bribenia.Audio.Encoding.Attributes
{
  /// <summary>
  /// Whether a file path is read from or written to.
  /// </summary>
  public enum AudioEncodeParamPathType
  {
    Source,
    Destination,
  }
}
