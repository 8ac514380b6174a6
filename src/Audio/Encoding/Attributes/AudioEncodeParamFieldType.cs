namespace Bribenia.Audio.Encoding.Attributes
{
  /// <summary>
  /// The input that the export window shows for a field.
  /// </summary>
  public enum AudioEncodeParamFieldType
  {
    FilePath,
    CheckBox,
    EnumDropDown,
    EnumSlider,
    NumberSlider,
    NumberBox,
    TextBox,
  }
}
